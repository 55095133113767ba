/*
 * Static helpers for the rest of the add-on. They answer whether the local head may be spectated
 * or is active, test for the last extraction point extracting, and compute a stat curve with
 * diminishing returns. DeathHeadHopperObj holds the input object that the game-start patch
 * creates; LocalDeathHeadActive depends on it.
 */
using System.Linq;
using DeathHeadHopper.DeathHead;
using DeathHeadHopper.Items;
using UnityEngine;

namespace DeathHeadHopper.Helpers
{
	public static class DHHFunc
	{
		public static GameObject DeathHeadHopperObj;

		/// <summary>
		/// True only for the local player's own avatar, and only in a level or the shop.
		/// </summary>
		public static bool IsDeathHeadSpectatable(PlayerAvatar player)
		{
			// Checking for level/shop is probably redundant here
			return player == PlayerAvatar.instance && (SemiFunc.RunIsLevel() || SemiFunc.RunIsShop());
		}

		public static bool IsLastPointExtracting()
		{
			RoundDirector instance = RoundDirector.instance;
			// With 3 extraction points, this holds once 2 are completed and the current point
			// exists and is extracting or in a phase-two state.
			return instance.extractionPointsCompleted >= instance.extractionPoints - 1 // All extraction points completed
				&& instance.extractionPointCurrent
				&& (instance.extractionPointCurrent.currentState == ExtractionPoint.State.ActiveExtracting // Current point is extracting
					|| instance.extractionPointCurrent.currentState == ExtractionPoint.State.PhaseTwoActiveExtracting
					|| instance.extractionPointCurrent.currentState == ExtractionPoint.State.PhaseTwoComplete);
		}
		/// <summary>
		/// Each level adds increase; past the first `levels` levels each further level adds factor times
		/// what the level before it added.
		/// </summary>
		public static float StatWithDiminishingReturns(float baseValue, float increase, int level, int levels, float factor)
		{
			// Example: base 10, increase 2, level 4, levels 2, factor 0.5 adds 2, 2, 1 and 0.5,
			// giving 15.5. A level of 0 or less returns baseValue.
			float value = baseValue;
			float step = increase;
			for (int i = 1; i <= level; i++)
			{
				if (i > levels)
					step *= factor;
				value += step;
			}
			return value;
		}

		public static DeathHeadController GetLocalDeathHeadController()
		{
			// Returns null when there is no local avatar, no death head, or no DeathHeadController
			// on it.
			return PlayerAvatar.instance?.playerDeathHead?.GetComponent<DeathHeadController>();
		}

		public static bool LocalDeathHeadActive()
		{
			// Uses activeSelf, so only the object's own active flag counts, not its parents'.
			return DeathHeadHopperObj != null && DeathHeadHopperObj.activeSelf && GetLocalDeathHeadController() != null;
		}

		public static float ActivePlayerNearestDistance(Vector3 position)
		{
			// Disabled players are left out. With none left, the result is positive infinity
			// instead of an exception from Min.
			return GameDirector.instance.PlayerList.Where(p => !p.isDisabled)
				.Select(p => Vector3.Distance(p.transform.position, position))
				.DefaultIfEmpty(float.PositiveInfinity).Min();
		}

		public static bool IsHeadChargerBattery(ItemBattery battery)
		{
			return battery.GetComponent<DHHItemHeadCharger>() != null;
		}
	}
}
