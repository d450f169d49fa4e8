/*
 * BepInEx entry point. On the first Awake it stores itself in the static Instance, creates the log
 * source the patches write through, and applies the LandminePatch patches.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using SilentLandmines.Patches;

namespace SilentLandmines
{
    [BepInPlugin(PluginData.ModGUID, PluginData.ModName, PluginData.ModVersion)]
    public class Plugin : BaseUnityPlugin
    {
        private readonly Harmony _harmony = new Harmony(PluginData.ModGUID);
        public static Plugin Instance { get; private set; }
        internal ManualLogSource Logger;

        private void Awake()
        {
            // A repeated Awake returns here, so the patches are applied only once.
            if (Instance != null) return;

            Instance = this;

            Logger = BepInEx.Logging.Logger.CreateLogSource(PluginData.ModGUID);
            Logger.LogInfo($"{PluginData.ModName} {PluginData.ModVersion} has awakened.");

            _harmony.PatchAll(typeof(LandminePatch));
        }
    }
}
