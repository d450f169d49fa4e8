/*
 * Decides on the server whether and when bounty enemies spawn during a round, and keeps a
 * per-round log of killed enemies. One shared instance holds all of this state.
 * ServerUpdateOnRoundStart is called again and again while a round runs. It passes through a chain
 * of early exits before it rolls a per-hour chance. ServerUpdateOnRoundEnd must run between rounds
 * to clear the counters, the retry hour and the kill list. A successful roll asks
 * SpawnEnemyManager for a random enemy and passes its name and reward to UIManager for a
 * notification.
 */
using KillThemAll.Extras;
using KillThemAll.Models;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;
using Unity.Netcode;
using UnityEngine;

namespace KillThemAll.Managers
{
    class BountyManager
    {

        /// <summary>
        /// One entry in enemyKilledList: the enemy's name, the killer's name, whether the enemy was
        /// a bounty, and the reward recorded for it.
        /// </summary>
        public struct EnemyKilled
        {
            public string name;
            public string killerName;
            public bool wasBounty;
            public int reward;
        }

        const string modGUID = "KillThemAll.BManager";

        private static BountyManager _instance;

        public bool isRoundActive = false;
        /// <summary>
        /// Both chances are compared with a roll of 0 to 99, so 100 always passes and 0 never does.
        /// chanceToSpawnPerRound is rolled once per round and chanceToSpawnPerHour on each retry.
        /// </summary>
        public int chanceToSpawnPerRound = 100;
        public int chanceToSpawnPerHour = 100;
        /// <summary>
        /// Hours added to the current round time after a failed roll and after a spawn, giving the
        /// next retryAtThisHour.
        /// </summary>
        public int timeBetweenRetryingBounties = 1;
        public int timeBetweenSuccesfulBounties = 3;
        public int bountiesPerRound = 1;

        public int spawnAfterHour = 12;
        public int rewardMultiplier = 16;


        public bool isHost = false;

        private int bountiesSpawnedThisRound = 0;
        /// <summary>
        /// The round time at which the next roll may happen. At 0 the first eligible call rolls at
        /// once; at 24 or more no further attempts are made this round.
        /// </summary>
        private int retryAtThisHour = 0;

        /// <summary>
        /// Caches the once-per-round roll; checkedIfItShouldSpawn keeps it from being rolled again
        /// until ServerUpdateOnRoundEnd clears both.
        /// </summary>
        private bool shouldSpawnThisRound = false;
        private bool checkedIfItShouldSpawn = false;

        public List<EnemyKilled> enemyKilledList = new List<EnemyKilled>();

        public Terminal terminal;
        /// <summary>
        /// Creates the shared instance on first access and returns that same instance afterwards.
        /// </summary>
        public static BountyManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BountyManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Keeps the "need to wait" message to one log per wait period; it is cleared after each
        /// roll and at round end.
        /// </summary>
        bool once = false;

        /// <summary>
        /// Each call either returns early or makes exactly one roll. Example with chances of 100,
        /// one bounty per round and spawnAfterHour 12: at time 13 with retryAtThisHour 0 the roll
        /// passes, the count becomes 1, retryAtThisHour becomes 16 and a bounty spawns. Later calls
        /// stop at the count check.
        /// </summary>
        public void ServerUpdateOnRoundStart()
        {


            if (!checkedIfItShouldSpawn)
            {
                if (CheckIfBountyShouldSpawnThisRound())
                {
                    Utils.DebugLog("Bounty will spawn this round!");
                }
                else
                {
                    Utils.DebugLog("Bounty will not spawn this round!");
                }

                checkedIfItShouldSpawn = true;
            }

            if (!shouldSpawnThisRound) return;

            if (retryAtThisHour >= 24) return;

            if (bountiesPerRound == 0) return;

            if (bountiesSpawnedThisRound >= bountiesPerRound) return;

            if (Utils.GetTimeOfRound() < spawnAfterHour) return;


            if (Utils.GetTimeOfRound() >= retryAtThisHour)
            {
                Utils.DebugLog("Its time to try again and its: " + Utils.GetTimeOfRound().ToString());
            }
            else 
            {
                if (!once)
                {
                    Utils.DebugLog("Need to wait till " + retryAtThisHour.ToString() + ", and its: " + Utils.GetTimeOfRound().ToString());
                    once = true;
                }
                return;
            }

            once = false;

            int rarity = UnityEngine.Random.Range(0, 100);
            Utils.DebugLog("Chance = " + rarity + ", need below" + chanceToSpawnPerHour);
            // Example: with chanceToSpawnPerHour 30, a roll of 45 fails, so at time 14 the next
            // try is set for 15.
            if (rarity >= chanceToSpawnPerHour)
            {
                
                retryAtThisHour = Utils.GetTimeOfRound() + timeBetweenRetryingBounties;
                Utils.DebugLog("Didnt pass rarity check retrying bounty at: " + retryAtThisHour.ToString());
            }
            else
            {
                if (bountiesSpawnedThisRound < bountiesPerRound)
                {
                    bountiesSpawnedThisRound += 1;
                    retryAtThisHour = Utils.GetTimeOfRound() + timeBetweenSuccesfulBounties;
                    Utils.DebugLog("Bounty spawned | count: " + bountiesSpawnedThisRound.ToString());
                    Utils.DebugLog("Next spawn try at: " + retryAtThisHour.ToString());
                    OnSpawnBounty();
                }

                
            }
        }

        
        /// <summary>
        /// Must run before the next round so that the per-round roll is made again and the counts,
        /// retry hour and kill list start empty.
        /// </summary>
        public void ServerUpdateOnRoundEnd()
        {
            once = false;
            checkedIfItShouldSpawn = false;
            shouldSpawnThisRound = false;
            bountiesSpawnedThisRound = 0;
            retryAtThisHour = 0;
            enemyKilledList.Clear();
            Utils.DebugLog("ServerUpdateOnRoundEnd: resetting values");

        }

        /// <summary>
        /// Stores the result in shouldSpawnThisRound as well as returning it; that stored value is
        /// what ServerUpdateOnRoundStart checks afterwards.
        /// </summary>
        public bool CheckIfBountyShouldSpawnThisRound()
        {
            var rarity = UnityEngine.Random.Range(0, 100);
            return shouldSpawnThisRound = rarity < chanceToSpawnPerRound;
        }

        /// <summary>
        /// rewardOut receives the reward that SpawnEnemyManager picked for the spawned enemy, so
        /// the notification shows that same value.
        /// </summary>
        public void OnSpawnBounty()
        {
            int rewardOut = 0;
            var name = SpawnEnemyManager.Instance.SpawnRandomEnemy(out rewardOut);
            UIManager.Instance.PrepareOnBountyServerRPC_Notification(name, rewardOut);
        }

        /// <summary>
        /// Appends one record per call without checking for duplicates, so an enemy reported twice
        /// appears twice. The list lasts until ServerUpdateOnRoundEnd.
        /// </summary>
        public void SaveKilledEnemy(string name, string player, bool wasBounty, int reward)
        {
            EnemyKilled enemyKilled;
            enemyKilled.name = name;
            enemyKilled.killerName = player;
            enemyKilled.wasBounty = wasBounty;
            enemyKilled.reward = reward;

            Utils.DebugLog("Added killed enemy: " +
                enemyKilled.name + " that died by: " +
                enemyKilled.killerName + " for " +
                enemyKilled.reward + (enemyKilled.wasBounty ? " and was a bounty" : " and was not a bounty"));

            enemyKilledList.Add(enemyKilled);
        }

        /// <summary>
        /// Adds the reward to the terminal's shared credits, then sends the new total and the
        /// dropship item count through the terminal's server RPC. Without a terminal reference it
        /// only logs and changes nothing.
        /// </summary>
        private void GiveCreditsToCrew(int reward)
        {
            if(terminal == null)
            {
                Utils.DebugLog("ERROR: Reference to terminal is null! Cant give credits");
                return;
            }
            terminal.groupCredits += reward;
            terminal.SyncGroupCreditsServerRpc(terminal.groupCredits, terminal.numberOfItemsInDropship);
        }
    }
}
