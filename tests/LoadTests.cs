/*
 * Checks, on the host that HostFixture starts once for the collection, that both plug-ins load
 * correctly. A second SilentLandmines Plugin must leave its singleton and patches unchanged, and a
 * landmine must stay silent until pressed. KillThemAll must load its assets, register the tomb
 * item with LethalLib, patch once, and attach its four emitters to every player object that
 * spawns.
 */
using GameNetcodeStuff;
using HarmonyLib;
using KillThemAll.Extras;
using KillThemAll.Managers;
using KillThemAll.Network;
using SilentLandmines;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class LoadTests
    {
        private readonly HostFixture fixture;

        public LoadTests(HostFixture fixture) => this.fixture = fixture;

        [Fact]
        public void SilentLandminesLoadsOnceAndPatchesOnce()
        {
            var first = Plugin.Instance;
            Assert.NotNull(first);

            // A second Plugin component acts as a repeated load; the asserts below need Instance
            // to remain the first one and each patched method to carry exactly one patch.
            new GameObject("Loaded again").AddComponent<Plugin>();

            Assert.Same(first, Plugin.Instance);
            Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(Landmine), "Start")).Postfixes);
            Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(Landmine), "PressMineServerRpc")).Prefixes);
        }

        [Fact]
        public void LandmineIsSilentUntilPressed()
        {
            var landmine = fixture.Host.PlaceLandmine();
            Assert.False(landmine.mineAudio.enabled);
            Assert.False(landmine.mineFarAudio.enabled);
            // Animator speed 0 holds the mine's animation still until the press sets it back to 1.
            Assert.Equal(0, landmine.mineAnimator.speed);

            landmine.PressMineServerRpc();

            Assert.True(landmine.mineAudio.enabled);
            Assert.True(landmine.mineFarAudio.enabled);
            Assert.Equal(1, landmine.mineAnimator.speed);
        }

        [Fact]
        public void KillThemAllLoadsItsAssetsRegistersTheTombAndBindsEmitters()
        {
            var manager = KillableEnemyManager.Instance;
            Assert.True(manager.hitmarkHUD.GetComponent<Animator>());
            Assert.True(manager.hitmarkSfx[0]);
            Assert.True(manager.enemyDeathEffect && manager.tombDropEffect && manager.enemyBountyEffect);
            Assert.True(manager.playerReactionSfx[0]);
            // ConvertAll keeps list order, so this checks both element names and their order.
            Assert.Equal(new[] { "NotificationElement", "NotificationTopElement" }, UIManager.Instance.notificationElementObj.ConvertAll(e => e.name));
            Assert.True(manager.colliderTest);
            var tomb = manager.enemyTomb.spawnPrefab.GetComponent<TombScrap>();
            // The prefab's TombScrap starts disabled; TombTests expect a loaded tomb to become
            // enabled.
            Assert.False(tomb.enabled);
            Assert.Same(manager.enemyTomb, tomb.itemProperties);
            Assert.True(manager.enemyTomb.saveItemVariable);
            Assert.Contains(manager.enemyTomb.spawnPrefab, LethalLib.Modules.NetworkPrefabs.prefabs);
            Assert.Contains(LethalLib.Modules.Items.scrapItems, scrap => scrap.item == manager.enemyTomb);
            Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(EnemyAI), "HitEnemy")).Postfixes);
            Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(NetworkSpawnManager), "DespawnObject")).Prefixes);

            var joined = new GameObject("Joined player").AddComponent<PlayerControllerB>();
            // Spawning the player's NetworkObject is what has to attach the emitters checked
            // below.
            joined.gameObject.AddComponent<NetworkObject>().Spawn();

            Assert.True(joined.GetComponent<KillableEnemyEmitter>());
            Assert.True(joined.GetComponent<UIEmitter>());
            Assert.True(joined.GetComponent<TombScrapEmitter>());
            Assert.True(joined.GetComponent<OnSpawnEnemiesEmitter>());
            // Despawned so the extra player does not reach later tests sharing the host.
            joined.NetworkObject.Despawn();
        }
    }
}
