/*
 * Lets any client ask the server to tell every client to add the bounty aura to the enemy with the
 * given network object id.
 */
using KillThemAll.Managers;
using Unity.Netcode;
namespace KillThemAll.Network
{
    public class OnSpawnEnemiesEmitter : NetworkBehaviour
    {
        [ServerRpc(RequireOwnership = false)]
        public void AddObjectServerRpc(ulong enemyObjectId)
        {
            AddObjectClientRpc(enemyObjectId);
        }

        [ClientRpc]
        public void AddObjectClientRpc(ulong objectId)
        {
            SpawnEnemyManager.Instance.AddAuraToBounty(objectId);
        }
    }
}
