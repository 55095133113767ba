// Stand-in for the Unity engine's physics step (Physics): moves nothing yet beyond what the host steps.
namespace UnityEngine
{
    public static partial class Physics
    {
        internal static void Step(float dt) { }
    }
}
