/*
 * Loads the "deathheadhopper" AssetBundle from the folder that holds the plugin assembly, and
 * takes the head phase material from it. If the bundle fails to load, an error is logged and
 * headPhaseMaterial stays null.
 */
using System.IO;
using System.Reflection;
using UnityEngine;

namespace DeathHeadHopper.Managers
{
	public static class DHHAssetManager
	{
		private const string _mainAssetBundle = "deathheadhopper";

		public static Material headPhaseMaterial;

		public static void LoadAssets()
		{
			DeathHeadHopper.Logger.LogInfo("Loading Assets...");

			AssetBundle mainBundle = LoadAssetBundle(_mainAssetBundle);

			if (mainBundle == null)
			{
				DeathHeadHopper.Logger.LogError("Failed to load asset bundle :(");
				return;
			}
			// LoadAsset returns null if the path is not in the bundle, so the material can be null
			// even though success is logged.
			headPhaseMaterial = mainBundle.LoadAsset<Material>("Assets/DeathHeadHopper/Head Phase.mat");

			DeathHeadHopper.Logger.LogInfo("Assets loaded!");
		}

		private static AssetBundle LoadAssetBundle(string name)
		{
			DeathHeadHopper.Logger.LogDebug("DeathHeadHopper: Loading Asset Bundle: " + name);
			string assemblyLocation = Assembly.GetExecutingAssembly().Location;
			string assemblyDirectory = Path.GetDirectoryName(assemblyLocation);
			string assetBundlePath = Path.Combine(assemblyDirectory, name);

			return AssetBundle.LoadFromFile(assetBundlePath);
		}
	}
}
