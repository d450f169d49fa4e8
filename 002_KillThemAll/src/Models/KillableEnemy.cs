/*
 * Keeps health, reward and bounty state for one enemy and turns hits on it into network messages.
 * DoDamage lowers health locally. On the host or server it then either reports a death to
 * KillableEnemyManager or relays the damage through the KillableEnemyEmitter on the first player's
 * object. DespawnEnemy removes the enemy's network object after a short delay.
 */
using KillThemAll.Extras;
using KillThemAll.Managers;
using KillThemAll.Network;
using System;
using System.Collections.Generic;
using System.Collections;
using Unity.Netcode;
using UnityEngine;


namespace KillThemAll.Models
{
    public class KillableEnemy : MonoBehaviour
    {
        private ulong networkObjectId;
        private EnemyAI enemyAI;
        private GameObject collisionAIObject;

        /// <summary>
        /// Health starts at 0 and DoDamage ignores hits while health is 0, so currentHealth must be
        /// set before hits count.
        /// </summary>
        private int startingHealth = 0;
        private int currentHealth = 0;
        private int reward = 0;
        private Boolean bounty = false;

        

        public EnemyAI EnemyAI { get=> enemyAI; set => enemyAI = value; }
        public GameObject CollisionAIObject { get => collisionAIObject; set => collisionAIObject = value; }
        public ulong NetworkObjectId { get => networkObjectId; set => networkObjectId = value; }
        public int CurrentHealth { get => currentHealth; set => currentHealth = value; }
        public int StartingHealth { get => startingHealth; set => startingHealth = value; }
        public int Reward { get => reward; set => reward = value; }
        public bool isBounty { get => bounty; set => bounty = value; }


        /// <summary>
        /// Example: health 3 hit for 5 drops to -2, is clamped to 0 and takes the death path; a hit
        /// of 1 leaves 2 and takes the damage path. Callers that are neither host nor server change
        /// only their local health and send nothing.
        /// </summary>
        public void DoDamage(int amount, ulong playerThatKilled_Id)
        {
            if (currentHealth == 0) return;

            currentHealth -= amount;
            if (currentHealth < 0)
            {
                currentHealth = 0;
            }


            if(currentHealth == 0)
            {
                if (enemyAI.IsHost || enemyAI.IsServer)
                {
                    // Disabling the child collision detector stops further hits from registering
                    // on the dead enemy. The return means no damage RPC follows the death RPC.
                    enemyAI.gameObject.GetComponentInChildren<EnemyAICollisionDetect>().enabled = false;
                    Utils.DebugLog("KillableEnemy: DoDamage() Enemy died sending ServerRPC");
                    KillableEnemyManager.Instance.OnEnemyDeathPrepareServerRPC(enemyAI.NetworkObjectId, playerThatKilled_Id);
                    return;
                }
            }

            if (enemyAI.IsHost || enemyAI.IsServer)
            {
                Utils.DebugLog("KillableEnemy: DoDamage() Enemy took damge sending ServerRPC");
                StartOfRound.Instance.allPlayerScripts[0].gameObject.GetComponent<KillableEnemyEmitter>().DoDamageServerRpc(enemyAI.NetworkObjectId, playerThatKilled_Id, amount);
            }
        }

        public void DespawnEnemy()
        {
            StartCoroutine(DespawnEnemyOvertime());
        }

        /// <summary>
        /// Waits 0.4 seconds, then despawns and destroys the network object if it still exists; an
        /// object that is already gone is skipped.
        /// </summary>
        public IEnumerator DespawnEnemyOvertime()
        {
            yield return new WaitForSeconds(.4f);
            if (enemyAI.NetworkObject)
            {
                Utils.DebugLog("Despawning network object: " + name);
                enemyAI.NetworkObject.Despawn(true);
            }
        }
    }
}
