/*
 * Lets the managers log through the plugin's logger with `using Logger = DeathHeadHopper.Logger;`.
 */
namespace DeathHeadHopper;

internal static class Logger
{
    internal static void LogDebug(object data) => DeathHeadHopper.Logger.LogDebug(data);
    internal static void LogInfo(object data) => DeathHeadHopper.Logger.LogInfo(data);
    internal static void LogWarning(object data) => DeathHeadHopper.Logger.LogWarning(data);
    internal static void LogError(object data) => DeathHeadHopper.Logger.LogError(data);
}
