/// <summary>
/// Identity constants passed to the BepInPlugin attribute on the plugin class.
/// </summary>
public static class PluginInfo
{
    public const string PLUGIN_GUID = "com.lanbenex.playercounter";
    public const string PLUGIN_NAME = "PlayerCounterMod";
    public const string PLUGIN_VERSION = "1.1.0";
}
