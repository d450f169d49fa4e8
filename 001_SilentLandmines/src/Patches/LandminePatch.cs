/*
 * Harmony patches on the game's Landmine class. A postfix on Start disables both mine audio
 * sources and freezes the animator. A prefix on PressMineServerRpc switches them back on before
 * that method's own body runs. Both methods reach the private fields through Harmony's
 * triple-underscore parameter names.
 */
using HarmonyLib;
using UnityEngine;

namespace SilentLandmines.Patches
{
    [HarmonyPatch(typeof(Landmine))]
    public class LandminePatch
    {
        [HarmonyPatch("Start")]
        [HarmonyPostfix]
        private static void SilenceLandmine(ref AudioSource ___mineAudio, ref AudioSource ___mineFarAudio, ref Animator ___mineAnimator)
        {
            ___mineAudio.enabled = false;
            ___mineFarAudio.enabled = false;
            // Speed 0 freezes the animator without disabling it, so setting speed back to 1 later
            // lets it continue.
            ___mineAnimator.speed = 0;

            Plugin.Instance.Logger.LogDebug("A landmine has been silenced.");
        }

        [HarmonyPatch("PressMineServerRpc")]
        [HarmonyPrefix]
        private static void RestoreLandmineAnimator(ref AudioSource ___mineAudio, ref AudioSource ___mineFarAudio, ref Animator ___mineAnimator)
        {
            ___mineAnimator.speed = 1;
            ___mineAudio.enabled = true;
            ___mineFarAudio.enabled = true;
        }
    }
}
