/*
 * Spawns a random enemy from listOfSpawnableEnemies as a bounty and attaches the bounty aura.
 * SpawnRandomEnemy picks an entry. SpawnEnemy places it at a random outside AI node or inside
 * vent, spawns it on the network, makes sure it has a KillableEnemy through KillableEnemyManager
 * and sets its bounty reward, then asks OnSpawnEnemiesEmitter to reach the clients.
 * AddAuraToBounty parents the bounty effect to the enemy found by id.
 */
using KillThemAll.Extras;
using KillThemAll.Network;
using LethalLib.Modules;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace KillThemAll.Managers
{
    internal class SpawnEnemyManager
    {
        //
        // Config
        //
        public struct Enemy
        {
            public string name;
            public GameObject prefab;
            public bool isOutside;
        }
        /// <summary>
        /// Must hold at least one entry before SpawnRandomEnemy runs, because an empty list still
        /// makes it read index 0.
        /// </summary>
        public static List<Enemy> listOfSpawnableEnemies = new List<Enemy>();

        //
        // SINGLETON
        //
        private const string modGUID = "KillThemAll.SManager";
        private static SpawnEnemyManager _instance;

        public static SpawnEnemyManager Instance
        {
            get { return _instance ?? (_instance = new SpawnEnemyManager()); }
        }
        //

        //
        // spawning
        //
        public string SpawnRandomEnemy(out int reward)
        {
            var enemyData = listOfSpawnableEnemies[UnityEngine.Random.Range(0, listOfSpawnableEnemies.Count)];
            // The reward comes back as 0 when the spawned object has no EnemyAI or no health entry
            // matched.
            reward = SpawnEnemy(enemyData);
            return enemyData.name;
        }

        private int SpawnEnemy(Enemy enemy)
        {
            Vector3 position = Vector3.zero;
            // Outside enemies start at a random outside AI node; the others start at the floor
            // node of a random vent.
            if (enemy.isOutside)
                position = RoundManager.Instance.outsideAINodes[UnityEngine.Random.Range(0, RoundManager.Instance.outsideAINodes.Length)].transform.position;
            else
                position = RoundManager.Instance.allEnemyVents[UnityEngine.Random.Range(0, RoundManager.Instance.allEnemyVents.Length)].floorNode.position;

            if (!enemy.prefab)
            {
                Utils.DebugLog("enemy.prefab null");
            }
            var spawnedEnemy = UnityEngine.Object.Instantiate(enemy.prefab, position, Quaternion.identity);
            
            //spawn object
            Unity.Netcode.NetworkObject networkObject = spawnedEnemy.GetComponentInChildren<Unity.Netcode.NetworkObject>();
            // Passing true ties the network object's lifetime to the scene.
            networkObject.Spawn(true);

            //if no killableEnemy class attached, attach then assign data
            if (spawnedEnemy.GetComponent<Models.KillableEnemy>() == null)
            {
                if (spawnedEnemy.GetComponent<EnemyAI>() == null)
                    Utils.DebugLog("ERROR: Cant find EnemyAI Class on " + spawnedEnemy.name);

                var enemyAI = spawnedEnemy.GetComponent<EnemyAI>();
                if (enemyAI == null)
                {
                    Utils.DebugLog("ERROR: Cant find EnemyAI Class on " + spawnedEnemy.name);
                    return 0;
                }

                // A null result means no health entry matched: the enemy stays spawned but is no
                // bounty, and the caller gets 0.
                var killable = KillableEnemyManager.Instance.AssignKillableClassToEnemy(enemyAI);
                if (killable == null)
                    return 0;
                killable.isBounty = true;
                // 100 HP with base 10 and multiplier 2 gives 2000.
                killable.Reward = (killable.StartingHealth * KillableEnemyManager.Instance.baseKillRewardMultiplier) * BountyManager.Instance.rewardMultiplier;
                Utils.DebugLog("(had to attach KE class) spawned bounty: " + spawnedEnemy.name + ", reward: " + killable.Reward);

                //apply aura vfx on all clients using server rpc + network object/trigger
                StartOfRound.Instance.allPlayerScripts[0].gameObject.GetComponent<OnSpawnEnemiesEmitter>().AddObjectServerRpc(networkObject.NetworkObjectId);
                return killable.Reward;
            }
            else
            {
                // An enemy that is already killable keeps its current health; only the bounty flag
                // and the reward change.
                var killable = spawnedEnemy.GetComponent<Models.KillableEnemy>();
                killable.isBounty = true;
                killable.Reward = (killable.StartingHealth * KillableEnemyManager.Instance.baseKillRewardMultiplier) * BountyManager.Instance.rewardMultiplier;
                Utils.DebugLog("(class already attached) spawned bounty: " + spawnedEnemy.name + ", reward: " + killable.Reward);

                //apply aura vfx on all clients using server rpc + network object/trigger
                StartOfRound.Instance.allPlayerScripts[0].gameObject.GetComponent<OnSpawnEnemiesEmitter>().AddObjectServerRpc(networkObject.NetworkObjectId);
                return killable.Reward;
            }
        }

        //
        // Spawn bounty VFX behind the enemy
        //
        public void AddAuraToBounty(ulong enemy_Id)
        {
            var enemyAI = enemy_Id.GetEnemyAIClassFromNetID();
            if (enemyAI)
            {
                GameObject effect = UnityEngine.Object.Instantiate(KillableEnemyManager.Instance.enemyBountyEffect, Vector3.zero, Quaternion.identity);
                // After parenting, a zero local position and rotation keep the effect centred on
                // the enemy as it moves; an unknown id is only logged.
                effect.transform.SetParent(enemyAI.transform, false);
                effect.transform.localRotation = Quaternion.identity;
                effect.transform.localPosition = Vector3.zero;
            }
            else Utils.DebugLog("Could not find bounty enemy class to spawn aura!");
        }
    }
}
