// Stand-in for the one Harmony member that Lib.Harmony 2.4.3 lacks: Harmony.UnpatchSelf().
namespace HarmonyLib
{
    public static class HarmonyUnpatchSelfExtension
    {
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
