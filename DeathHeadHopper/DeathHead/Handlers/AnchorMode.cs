/*
 * Three modes: Always, ExtractionPointsCompleted and Never.
 */
namespace DeathHeadHopper.DeathHead.Handlers
{
    public enum AnchorMode
    {
        Always,
        ExtractionPointsCompleted,
        Never
    }
}
