// Stand-in for the one member that the BepInEx build of Harmony has and Lib.Harmony lacks:
// UnpatchSelf hands on to Lib.Harmony's UnpatchAll with the instance's own id.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
