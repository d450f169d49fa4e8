/*
 * Relays enemy damage and kills. Any client may call the server RPCs, which resend the same
 * arguments to every client, where KillableEnemyManager applies the hit or the death.
 */
using KillThemAll.Managers;
using Unity.Netcode;

namespace KillThemAll.Network
{
    public class KillableEnemyEmitter : NetworkBehaviour
    {

        /// <summary>
        /// RequireOwnership false lets callers that do not own this player object invoke it.
        /// </summary>
        [ServerRpc(RequireOwnership = false)]
        public void DoDamageServerRpc(ulong enemyObjectId, ulong playerObjectId, int damage)
        {
            DoDamageClientRpc(enemyObjectId, playerObjectId, damage);
        }

        [ServerRpc(RequireOwnership = false)]
        public void DoKillServerRpc(ulong objectId, ulong playerObjectId)
        {
            DoKillClientRpc(objectId, playerObjectId);
        }


        [ClientRpc]
        public void DoDamageClientRpc(ulong objectId, ulong playerObjectId, int damage)
        {
            KillableEnemyManager.Instance.OnEnemyHit(objectId, playerObjectId, damage);
        }

        [ClientRpc]
        public void DoKillClientRpc(ulong objectId, ulong playerObjectId)
        {
            KillableEnemyManager.Instance.OnEnemyDeath(objectId, playerObjectId);
        }
    }
}
