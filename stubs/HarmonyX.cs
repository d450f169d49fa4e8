// Stand-in for HarmonyX, the Harmony fork the mods were written for (not served by any registry): its
// PatchAll(Type) overload, handed on to Lib.Harmony, which does the patching.
using System;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
