/*
 * Identity constants for the plugin: a unique id, a display name and a version string.
 */
namespace RecedeMod;

public static class MyPluginInfo
{
    public const string PLUGIN_GUID = "GaltaVex.RecedeMod";
    public const string PLUGIN_NAME = "RecedeMod";
    public const string PLUGIN_VERSION = "0.1.1";
}
