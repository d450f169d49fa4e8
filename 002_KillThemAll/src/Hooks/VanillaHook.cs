/*
 * Harmony patches that connect the mod to the game's lifecycle. They cover startup, host detection
 * at RoundManager.Start, bounty updates while enemies spawn and before props despawn,
 * killable-component assignment on enemy Start and Update, hit handling, save cleanup and
 * deletion, resending tomb data to joining clients, and building the spawnable-enemy list from the
 * terminal's moon catalogue. Most hooks return early unless Utils.isHost is true, and only GetHost
 * sets it, so those hooks need RoundManager.Start to have run.
 */
using GameNetcodeStuff;
using HarmonyLib;
using KillThemAll.Extras;
using KillThemAll.Managers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace KillThemAll.Hooks;

internal class VanillaHook
{
    private const string modGUID = "KillThemAll.Vanilla";

    [HarmonyPatch(typeof(GameNetworkManager), "Start")]
    [HarmonyPostfix]
    private static void GameNetworkManagerPostStart(GameNetworkManager __instance)
    {
        KillThemAll.instance.Initialise();
    }

    [HarmonyPatch(typeof(GameNetworkManager), "SaveItemsInShip")]
    [HarmonyPostfix]
    private static void SaveItemsInShipPost()
    {
        Utils.DebugLog("Items saved!------------------------");
        // Runs after the game has written the ship's items, so the host can prune saved tombs that
        // were not kept.
        if (Utils.isHost)
        {
            KillThemAll.instance.RemoveSavedTombThatDontExist(GameNetworkManager.Instance.currentSaveFileName);
        }
    }

    [HarmonyPatch(typeof(StartOfRound), "OnClientConnect")]
    [HarmonyPostfix]
    private static void OnClientConnectPostfix(ulong clientId)
    {
        // On each connection the host resends every active tomb's network ID, names and variant
        // indexes as an RPC through player 0's TombScrapEmitter. Inactive tombs are excluded from
        // the search.
        if (Utils.isHost)
        {
            List<TombScrap> activeTombs = UnityEngine.Object.FindObjectsByType<TombScrap>(UnityEngine.FindObjectsInactive.Exclude, UnityEngine.FindObjectsSortMode.None).ToList();

            foreach (var tomb in activeTombs)
            {
                var tombNetworkID = tomb.GetComponent<Unity.Netcode.NetworkObject>().NetworkObjectId;
                StartOfRound.Instance.allPlayerScripts[0].gameObject.GetComponent<Network.TombScrapEmitter>().SendTombDataSaveServerRpc(tombNetworkID, tomb.enemyName, tomb.playerName, tomb.meshIndex, tomb.matIndex);
            }
        }
    }

    [HarmonyPatch(typeof(DeleteFileButton), "DeleteFile")]
    [HarmonyPrefix]
    private static void PrefixDeleteFileButton()
    {
        // A prefix, so the slot is read before the file is deleted; slots 0 to 2 map to the three
        // save names, and any other value falls back to the first.
        var id = UnityEngine.Object.FindAnyObjectByType<DeleteFileButton>().fileToDelete;
        string fileName = id switch
        {
            0 => "LCSaveFile1",
            1 => "LCSaveFile2",
            2 => "LCSaveFile3",
            _ => "LCSaveFile1"
        };
        KillThemAll.instance.OnDeleteGameSave(fileName);
        Utils.DebugLog("Delete saved = " + fileName);
    }

    [HarmonyPatch(typeof(RoundManager), "Start")]
    [HarmonyPrefix]
    private static void GetHost()
    {
        // The only place that sets isHost; the other hooks read it.
        Utils.isHost = RoundManager.Instance.NetworkManager.IsHost;
        Utils.DebugLog("RoundManager start=> Round Started");
    }

    [HarmonyPatch(typeof(RoundManager), "Update")]
    [HarmonyPrefix]
    private static void OnRoundManagerUpdate()
    {
        if (!StartOfRound.Instance)
            return;

        if (!Utils.isHost)
            return;

        // Runs on every RoundManager frame while enemies are spawning and the ship is not leaving,
        // so ServerUpdateOnRoundStart is called repeatedly during that time.
        if (RoundManager.Instance.isSpawningEnemies && !StartOfRound.Instance.shipIsLeaving)
        {
            BountyManager.Instance.ServerUpdateOnRoundStart();
        }
    }

    [HarmonyPatch(typeof(RoundManager), "DespawnPropsAtEndOfRound")]
    [HarmonyPrefix]
    private static void OnRoundManagerEnd()
    {
        if (!StartOfRound.Instance)
            return;

        if (!Utils.isHost)
            return;

        BountyManager.Instance.ServerUpdateOnRoundEnd();
    }

    [HarmonyPatch(typeof(PlayerControllerB), "ConnectClientToPlayerObject")]
    [HarmonyPostfix]
    private static void PostfixStartPlayer(PlayerControllerB __instance)
    {
        // Only the local player's connection builds the hitmarker HUD and the notification
        // parents.
        if (Utils.IsLocalPlayer(__instance))
        {
            KillableEnemyManager.Instance.SetupHitmarkerHUD(__instance);
            UIManager.Instance.Initialise();
        }
    }

    [HarmonyPatch(typeof(EnemyAI), "Start")]
    [HarmonyPostfix]
    private static void PostfixStartEnemy(EnemyAI __instance)
    {
        if (!__instance)
            return;

        if (!Utils.isHost)
            return;

        if (__instance.gameObject.GetComponent<Models.KillableEnemy>())
            return; // required for enemies spawning from outside for some reason, e.g manticoils (teleporter)

        KillableEnemyManager.Instance.AssignKillableClassToEnemy(__instance);
        Utils.DebugLog("Assigned values on host?: " + Utils.isHost);
    }

    [HarmonyPatch(typeof(EnemyAI), "Update")]
    [HarmonyPostfix]
    private static void PostfixUpdateEnemy(EnemyAI __instance)
    {
        if (!__instance)
            return;

        if (!Utils.isHost)
            return;

        if (__instance.gameObject.GetComponent<Models.KillableEnemy>())
            return; // required for enemies spawning from outside for some reason, e.g manticoils (teleporter)

        KillableEnemyManager.Instance.AssignKillableClassToEnemy(__instance);
    }

    [HarmonyPatch(typeof(EnemyAI), "HitEnemy")]
    [HarmonyPostfix]
    private static void HitPostfix(EnemyAI __instance, int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false)
    {
        // Hits without a player are ignored for both the hitmarker and the RPC.
        if (!playerWhoHit) return;

        // Play hitmarker for the local player

        if (Utils.IsLocalPlayer(playerWhoHit))
        {
            // The hitmarker plays on whichever machine controls the hitting player, before the
            // host check.
            KillableEnemyManager.Instance.PlayHitmarkerLocal(playerWhoHit);
        }

        // only the host prepares the server rpc

        if (!Utils.isHost)
            return;

        Utils.DebugLog("Hook: OnEnemyHit() Prepare ServerRPC");
        // Only network IDs and the force are passed, so the receiver must resolve them to objects
        // again.
        KillableEnemyManager.Instance.OnEnemyHitPrepareServerRPC(__instance.NetworkObjectId, playerWhoHit.NetworkObjectId, force);
    }

    [HarmonyPatch(typeof(Terminal), "Start")]
    [HarmonyPostfix]
    private static void GetAllEnemies(ref SelectableLevel[] ___moonsCatalogueList, Terminal __instance)
    {
        var enemy = new SpawnEnemyManager.Enemy();

        foreach (SelectableLevel level in ___moonsCatalogueList)
        {
            // inside enemy
            for (int i = 0; i < level.Enemies.Count; i++)
            {
                // Names already in the list are skipped, so each enemy name is added once across
                // all moons and across inside and outside lists.
                if (SpawnEnemyManager.listOfSpawnableEnemies.Any(x => x.name == level.Enemies[i].enemyType.enemyName))
                    continue;

                // "Lasso" is never added to the spawnable list.
                if (level.Enemies[i].enemyType.enemyName == "Lasso")
                    continue;

                enemy.name = level.Enemies[i].enemyType.enemyName;
                enemy.prefab = level.Enemies[i].enemyType.enemyPrefab;
                enemy.isOutside = level.Enemies[i].enemyType.isOutsideEnemy;
                Utils.DebugLog("Terminal start=> Enemy Found: " + enemy.name);

                SpawnEnemyManager.listOfSpawnableEnemies.Add(enemy);
            }

            // outside enemy
            for (int i = 0; i < level.OutsideEnemies.Count; i++)
            {
                if (SpawnEnemyManager.listOfSpawnableEnemies.Any(x => x.name == level.OutsideEnemies[i].enemyType.enemyName))
                    continue;

                if (level.OutsideEnemies[i].enemyType.enemyName == "Lasso")
                    continue;

                enemy.name = level.OutsideEnemies[i].enemyType.enemyName;
                enemy.prefab = level.OutsideEnemies[i].enemyType.enemyPrefab;
                enemy.isOutside = level.OutsideEnemies[i].enemyType.isOutsideEnemy;
                Utils.DebugLog("Terminal start=> Enemy Found: " + enemy.name);
                SpawnEnemyManager.listOfSpawnableEnemies.Add(enemy);
            }
        }

        BountyManager.Instance.terminal = __instance; // required for bounty to work
        Utils.DebugLog("server BountyManager.Instance.terminal " + BountyManager.Instance.terminal);
    }
}
