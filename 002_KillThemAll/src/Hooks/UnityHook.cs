/*
 * A Harmony prefix on NetworkSpawnManager.DespawnObject that removes a despawning enemy from both
 * of KillableEnemyManager's lookup dictionaries. This keeps the AI-to-ID and ID-to-AI maps free of
 * stale entries.
 */
using KillThemAll.Extras;
using KillThemAll.Models;
using HarmonyLib;
using System.Collections.Generic;
using GameNetcodeStuff;
using KillThemAll.Network;
using KillThemAll.Managers;

namespace KillThemAll.Hooks;

internal class UnityHook
{
    private const string modGUID = "KillThemAll.Unity";

    [HarmonyPrefix]
    [HarmonyPatch(typeof(Unity.Netcode.NetworkSpawnManager), "DespawnObject")]
    private static void PrefixDespawn(Unity.Netcode.NetworkSpawnManager __instance, Unity.Netcode.NetworkObject networkObject, bool destroyObject)
    {
        if (!networkObject)
            return;

        // Network objects without an EnemyAI pass through untouched.
        var enemy = networkObject.GetComponent<EnemyAI>();
        if (enemy != null)
        {
            KillableEnemyManager.Instance.EnemyAIToNetworkObjectID.Remove(enemy);
            KillableEnemyManager.Instance.NetworkObjectIDToEnemyAI.Remove(enemy.NetworkObjectId);
            Utils.DebugLog("Removed " + enemy.name + "'s network object");
        }
    }
}
