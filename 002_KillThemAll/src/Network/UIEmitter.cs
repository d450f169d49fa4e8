/*
 * Broadcasts on-screen notifications. Each server RPC can be called by any client and passes its
 * arguments unchanged to a client RPC. That client RPC makes UIManager show the kill or bounty
 * notice on every client for the given number of seconds.
 */
using KillThemAll.Managers;
using Unity.Netcode;
namespace KillThemAll.Network
{
    internal class UIEmitter : NetworkBehaviour
    {
        [ServerRpc(RequireOwnership = false)]
        public void DoNotificationOnKillServerRpc(string enemyName, string playerThatKilledName, int rewardForKill, bool isBounty, int secondsOnScreen)
        {
            DoNotificationOnKillClientRpc(enemyName, playerThatKilledName, rewardForKill, isBounty, secondsOnScreen);
        }

        [ServerRpc(RequireOwnership = false)]
        public void DoNotificationOnBountyServerRpc(string enemyName, int rewardForKill, int secondsOnScreen)
        {
            DoNotificationOnBountyClientRpc(enemyName, rewardForKill, secondsOnScreen);
        }

        /// <summary>
        /// Runs on every client, the host included, so all players see the kill notice with the
        /// same text and duration.
        /// </summary>
        [ClientRpc]
        public void DoNotificationOnKillClientRpc(string enemyName, string playerThatKilledName, int rewardForKill, bool isBounty, int secondsOnScreen)
        {
            UIManager.Instance.ShowEnemyKilledNotfication(enemyName, playerThatKilledName, rewardForKill, isBounty, secondsOnScreen);
        }

        [ClientRpc]
        public void DoNotificationOnBountyClientRpc(string enemyName, int rewardForKill, int secondsOnScreen)
        {
            UIManager.Instance.ShowEnemyBountyNotfication(enemyName, rewardForKill, secondsOnScreen);
        }
    }
}
