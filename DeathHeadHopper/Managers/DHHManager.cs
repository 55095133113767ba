/*
 * A persistent singleton: Awake stores the latest instance and keeps its object across scene
 * loads.
 */
using UnityEngine;

namespace DeathHeadHopper.Managers
{
	public class DHHManager : MonoBehaviour
	{
		public static DHHManager instance { get; private set; }

		protected void Awake()
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}
	}
}
