/*
 * Binds the flashlight flicker and anchor mode entries, then rewrites the config file without any
 * key=value line whose key is no longer bound. On the way, a true AnchorOnAllStages value becomes
 * AnchorMode.Always. Binding has to come before RemoveOrphanedEntries, because the migration
 * writes into anchorMode.
 */
using BepInEx.Configuration;
using DeathHeadHopper.DeathHead.Handlers;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DeathHeadHopper.Helpers
{
	public static class DHHConfig
	{
		public static ConfigEntry<bool> flashLightFlicker;
		public static ConfigEntry<AnchorMode> anchorMode;

		// Bind the config
		public static void BindConfig(ConfigFile Config)
		{
			DeathHeadHopper.Logger.LogInfo("Binding Config...");

			// Categories
			string general = "General";
			string host = "Host Client Config";

			// General
			flashLightFlicker = Config.Bind(
				general,
				"FlashlightFlicker",
				true,
				"The head flickers its flashlight to indicate when something is wrong."
			);

			// Host Client Only
			anchorMode = Config.Bind(
				host,
				"AnchorMode",
				AnchorMode.ExtractionPointsCompleted,
				"Always anchor head with a tether | anchor once the last extraction point is completed | never anchor."
			);

			RemoveOrphanedEntries(Config);
		}

		// Remove unused config entries
		public static void RemoveOrphanedEntries(ConfigFile Config)
		{
			// Find orphaned entries
			var entryDefinitions = Config.Keys.Select(x => x.Key).ToHashSet();

			// Maps the index of each line in the file to its orphaned key, so the second pass can
			// drop lines by position.
			var orphanedEntries = new Dictionary<int, string>();
			var lines = File.ReadAllLines(Config.ConfigFilePath);
			for (int i = 0; i < lines.Length; i++)
			{
				var line = lines[i];
				// Lines without '=' are skipped and kept, such as section headers, comments and
				// blank lines.
				var splitIndex = line.IndexOf('=');
				if (splitIndex == -1) continue;

				var key = line[..splitIndex].Trim();
				var value = line[(splitIndex + 1)..].Trim();

				// Keys are compared by name only, so a bound key name counts as in use under any
				// section.
				if (entryDefinitions.Contains(key)) continue;

				// Only a value that parses as true carries over to AnchorMode.Always. False or
				// unparsable values are just removed with the line.
				if (key == "AnchorOnAllStages" && bool.TryParse(value, out var result) && result)
				{
					DeathHeadHopper.Logger.LogWarning($"Config entry {key} is deprecated, loading value into new config entry {anchorMode.Definition.Key}");
					anchorMode.Value = AnchorMode.Always;
					Config.Save();
				}

				orphanedEntries.Add(i, key);
			}

			// Remove orphaned entries from file
			if (orphanedEntries.Count > 0)
			{
				DeathHeadHopper.Logger.LogWarning($"Removing orphaned {string.Join(", ", orphanedEntries.Values)} from config file");
				var nonOrphans = File.ReadAllLines(Config.ConfigFilePath).Where((line, i) => !orphanedEntries.ContainsKey(i)).ToArray();
				File.WriteAllLines(Config.ConfigFilePath, nonOrphans);
				// Reloaded so the in-memory ConfigFile matches the trimmed file.
				Config.Reload();
			}
		}
	}
}
