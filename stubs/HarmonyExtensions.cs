/*
 * Stand-in for the one member of the loader's own Harmony build that Lib.Harmony lacks:
 * UnpatchSelf, handed on to Lib.Harmony's UnpatchAll for the instance's id.
 */
namespace HarmonyLib;

public static class HarmonyExtensions
{
    public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
}
