using UnityEngine;

namespace DeathHeadHopper.Helpers
{
	public static class DHHFunc
	{
		public static GameObject DeathHeadHopperObj;

		public static bool IsDeathHeadSpectatable(PlayerAvatar player)
		{
			// Checking for level/shop is probably redundant here
			return player == PlayerAvatar.instance && (SemiFunc.RunIsLevel() || SemiFunc.RunIsShop());
		}

		public static bool IsLastPointExtracting()
		{
			RoundDirector instance = RoundDirector.instance;
			return instance.extractionPointsCompleted >= instance.extractionPoints - 1 // All extraction points completed
				&& instance.extractionPointCurrent
				&& (instance.extractionPointCurrent.currentState == ExtractionPoint.State.ActiveExtracting // Current point is extracting
					|| instance.extractionPointCurrent.currentState == ExtractionPoint.State.PhaseTwoActiveExtracting
					|| instance.extractionPointCurrent.currentState == ExtractionPoint.State.PhaseTwoComplete);
		}
	}
}
