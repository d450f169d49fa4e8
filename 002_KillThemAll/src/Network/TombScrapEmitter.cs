/*
 * Relays tomb scrap events from the server to every client. One RPC pair announces a new tomb to
 * KillableEnemyManager; the other pushes saved tomb data onto the existing TombScrap component
 * found by its id.
 */
using KillThemAll.Extras;
using KillThemAll.Managers;
using Unity.Netcode;
using UnityEngine;

namespace KillThemAll.Network
{
    internal class TombScrapEmitter : NetworkBehaviour
    {
        [ServerRpc(RequireOwnership = false)]
        public void SpawnTombServerRpc(ulong enemyKilled_Id, ulong playerThatKilled_Id, ulong tombScrap_Id, int scrapValue, int mesh, int mat)
        {
            SpawnTombClientRpc(enemyKilled_Id, playerThatKilled_Id, tombScrap_Id, scrapValue, mesh, mat);
        }

        [ClientRpc]
        public void SpawnTombClientRpc(ulong enemyKilled_Id, ulong playerThatKilled_Id, ulong tombScrap_Id, int scrapValue, int mesh, int mat)
        {
            KillableEnemyManager.Instance.OnTombScrapSpawn(enemyKilled_Id, playerThatKilled_Id, tombScrap_Id, scrapValue, mesh, mat);
        }

        /// <summary>
        /// Uses the default ownership rule, so unlike the other server RPCs here, only the owner of
        /// this object may call it.
        /// </summary>
        [ServerRpc]
        public void SendTombDataSaveServerRpc(ulong tombScrap_Id,string enemyName, string playerName, int mesh, int mat)
        {
            SendTombDataSaveClientRpc(tombScrap_Id, enemyName, playerName, mesh, mat);
        }

        [ClientRpc]
        public void SendTombDataSaveClientRpc(ulong tombScrap_Id, string enemyName, string playerName, int mesh, int mat)
        {
            // Each client looks up the scrap object by id and loads the names and the mesh and
            // material indexes into it.
            Utils.GetScrapObject(tombScrap_Id).GetComponent<TombScrap>().LoadItemSaveDataOnJoin(enemyName, playerName, mesh, mat);
        }
    }
}
