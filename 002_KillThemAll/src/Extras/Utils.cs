/*
 * Static helpers for the mod: debug logging gated by a flag on KillableEnemyManager, and lookups
 * that resolve a Netcode network object id to a player, enemy or scrap object. They also strip
 * enemy object names down to a short form, compare strings by Levenshtein distance, and give the
 * current in-game hour. SetupLog must run before any DebugLog call that passes the flag check,
 * because mls is only assigned there.
 */
using System;
using GameNetcodeStuff;
using KillThemAll.Managers;
using Unity.Netcode;
using UnityEngine;

namespace KillThemAll.Extras;

internal static class Utils
{
    public static bool isHost = false;
    private static BepInEx.Logging.ManualLogSource mls;
    private const string modGUID = "KillThemAll";

    public static void SetupLog()
    {
        mls = BepInEx.Logging.Logger.CreateLogSource(modGUID);
    }

    public static void DebugLog(string log)
    {
        // This returns before the logger is touched, but it needs KillableEnemyManager.Instance to
        // exist whenever DebugLog is called.
        if (Managers.KillableEnemyManager.Instance.debugLog == false) return;
        mls.LogInfo("--KillThemAll | " + log);
    }

    public static bool IsLocalPlayer(PlayerControllerB playerControllerClass)
    {
        // Check if the player we are trying to kill is us or the player from netid
        return StartOfRound.Instance.localPlayerController == playerControllerClass;
    }

    // This function returns the PlayerControllerB class from the network ID
    public static PlayerControllerB GetPlayerClassFromNetID(this ulong clientID)
    {
        // A ulong is never below zero, so the first test never holds; an id that is not spawned
        // returns null.
        if (clientID < 0 || NetworkManager.Singleton == null || !NetworkManager.Singleton.SpawnManager.SpawnedObjects.ContainsKey(clientID) || !NetworkManager.Singleton.SpawnManager.SpawnedObjects[clientID].gameObject)
        {
            return null;
        }
        GameObject playerObject = NetworkManager.Singleton.SpawnManager.SpawnedObjects[clientID].gameObject;
        // GetComponent yields null when the spawned object has no PlayerControllerB, so callers
        // get null for both unknown ids and non-player objects.
        return playerObject.GetComponent<PlayerControllerB>();
    }

    public static EnemyAI GetEnemyAIClassFromNetID(this ulong enemyID)
    {
        // These are the same guards as GetPlayerClassFromNetID, and the method returns null for an
        // id that is not currently spawned.
        if (enemyID < 0 || NetworkManager.Singleton == null || !NetworkManager.Singleton.SpawnManager.SpawnedObjects.ContainsKey(enemyID) || !NetworkManager.Singleton.SpawnManager.SpawnedObjects[enemyID].gameObject)
        {
            return null;
        }
        GameObject enemyObject = NetworkManager.Singleton.SpawnManager.SpawnedObjects[enemyID].gameObject;
        return enemyObject.GetComponent<EnemyAI>();
    }

    public static string GetEnemyName(this ulong enemyID)
    {
        if (enemyID < 0 || NetworkManager.Singleton == null || !NetworkManager.Singleton.SpawnManager.SpawnedObjects.ContainsKey(enemyID) || !NetworkManager.Singleton.SpawnManager.SpawnedObjects[enemyID].gameObject)
        {
            return null;
        }

        EnemyAI enemyClass = NetworkManager.Singleton.SpawnManager.SpawnedObjects[enemyID].gameObject.GetComponent<EnemyAI>();
        string enemyName = enemyClass.name;
        // Each Replace removes every occurrence anywhere in the name, so for example
        // "SpringEnemy(Clone)" becomes "Spring".
        enemyName = enemyName.Replace("Enemy", "");
        // "(Clone)" is removed whole before the lone parentheses; swapping the order would leave
        // "Clone" in the name.
        enemyName = enemyName.Replace("(Clone)", "");
        enemyName = enemyName.Replace(".prefab", "");
        enemyName = enemyName.Replace("default_", "");
        enemyName = enemyName.Replace("Obj", "");
        enemyName = enemyName.Replace("(", "");
        enemyName = enemyName.Replace(")", "");
        return enemyName;
    }

    public static string GetEnemyName(this EnemyAI enemyClass)
    {
        // This repeats the stripping in the ulong overload; keep the two lists in step so both
        // give the same name.
        string enemyName = enemyClass.name;
        enemyName = enemyName.Replace("Enemy", "");
        enemyName = enemyName.Replace("(Clone)", "");
        enemyName = enemyName.Replace(".prefab", "");
        enemyName = enemyName.Replace("default_", "");
        enemyName = enemyName.Replace("Obj", "");
        enemyName = enemyName.Replace("(", "");
        enemyName = enemyName.Replace(")", "");
        return enemyName;
    }

    public static double SimilarityRatio(string str1, string str2)
    {
        int distance = LevenshteinDistance(str1, str2);
        int maxLength = Math.Max(str1.Length, str2.Length);
        // The result lies between 0 and 1, since the distance never exceeds the longer length. For
        // example, "cat" against "cut" gives 1 - 1/3 ≈ 0.667. Two empty strings give 0.0/0, which
        // is NaN.
        return 1.0 - (double)distance / maxLength;
    }

    public static int LevenshteinDistance(string str1, string str2)
    {
        // dp[i, j] holds the edit distance between the first i characters of str1 and the first j
        // of str2.
        int[,] dp = new int[str1.Length + 1, str2.Length + 1];
        for (int i = 0; i <= str1.Length; i++)
        {
            for (int j = 0; j <= str2.Length; j++)
            {
                // The distance to an empty prefix equals the other prefix's length, which counts
                // all insertions or all deletions.
                if (i == 0)
                    dp[i, j] = j;
                else if (j == 0)
                    dp[i, j] = i;
                else
                {
                    int cost = (str1[i - 1] == str2[j - 1]) ? 0 : 1;
                    // This takes the cheapest of deletion, insertion, or substitution, where a
                    // match costs 0.
                    dp[i, j] = Math.Min(dp[i - 1, j] + 1, Math.Min(dp[i, j - 1] + 1, dp[i - 1, j - 1] + cost));
                }
            }
        }
        // The bottom-right cell covers both full strings; for example, "kitten" against "sitting"
        // gives 3.
        return dp[str1.Length, str2.Length];
    }

    public static GameObject GetScrapObject(this ulong scrapID)
    {
        if (scrapID < 0 || NetworkManager.Singleton == null || !NetworkManager.Singleton.SpawnManager.SpawnedObjects.ContainsKey(scrapID) || !NetworkManager.Singleton.SpawnManager.SpawnedObjects[scrapID].gameObject)
        {
            // This only writes to the log when debugLog is on.
            Utils.DebugLog("Scrap ID: " + scrapID + " Not found or Network Manager does not exist");
            return null;
        }

        GameObject scrapObject = NetworkManager.Singleton.SpawnManager.SpawnedObjects[scrapID].gameObject;
        return scrapObject;
    }

    public static int GetTimeOfRound()
    {
        // The day fraction is scaled to minutes in the day, then shifted by 360 minutes so that
        // time 0 is hour 6. With 18 hours and a fraction of 0.5, this gives 540 + 360 = 900.
        int timeInMinutes = ((int)(TimeOfDay.Instance.normalizedTimeOfDay * (60f * TimeOfDay.Instance.numberOfHours)) + 360);
        // Integer division truncates to whole hours, so 900 minutes gives 15.
        int hoursElapsed = timeInMinutes / 60;
        return hoursElapsed;
    }
}
