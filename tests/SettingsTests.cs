/*
 * Checks that KillThemAll settings flow from its config file into KillableEnemyManager and
 * BountyManager, and from there onto enemies as they spawn. The fixture wrote saved values before
 * loading (reward multiplier 3, hit marker off, rarity per round 60, Butler health 5), so these
 * win over defaults. An enemy whose name maps to a health entry gets a KillableEnemy whose Reward
 * is health times the multiplier. Tests that change a setting restore it in finally, because the
 * config and managers outlive each test.
 */
using System.IO;
using KillThemAll.Extras;
using KillThemAll.Managers;
using KillThemAll.Models;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class SettingsTests
    {
        private readonly HostFixture fixture;

        public SettingsTests(HostFixture fixture) => this.fixture = fixture;

        private static BepInEx.Configuration.ConfigFile Config => global::KillThemAll.KillThemAll.instance.Config;

        /// <summary>
        /// Each clone has the Butler prefab's behaviour under a chosen name, so only the name
        /// decides which health entry applies.
        /// </summary>
        private EnemyAI Spawn(string name) => fixture.Host.SpawnEnemy(GameHost.EnemyPrefab<ButlerEnemyAI>(name).gameObject, Vector3.zero);

        [Fact]
        public void GameStartBindsEverySettingTakingSavedValues()
        {
            var file = File.ReadAllText(Path.Combine(fixture.Host.Folder, "BepInEx", "config", "KillThemAll.Main.cfg"));
            // The saved "false" is expected back as "False". "Tomb Saving = " checks only the key,
            // since TombTests change its value.
            foreach (var entry in new[] { "Debug Log = True", "Hit Marker = False", "Hit Marker Sound Effect = True", "Player Reaction = True",
                "Enemy Death Effect = True", "Base Reward Multiplier = 3", "Rarity per round = 60", "Rarity per hour = 50",
                "Retry per failed bounty = 2", "Time between next bounty = 4", "Bounties per round = 2", "Spawn after specific hour = 11",
                "Reward Multiplier = 4", "Nutcracker Health = 3", "Butler Health = 5", "Lurker Health = 3", "Shrieker Health = 3", "Tomb Saving = " })
                Assert.Contains(entry, file);

            var manager = KillableEnemyManager.Instance;
            Assert.True(manager.debugLog);
            Assert.True(manager.playHitmarkSfx && manager.playerReactionAKSfx && manager.showEnemyDeathEffect);
            Assert.Equal(3, manager.baseKillRewardMultiplier);
            var bounty = BountyManager.Instance;
            Assert.Equal((60, 50, 2, 4, 2, 11, 4), (bounty.chanceToSpawnPerRound, bounty.chanceToSpawnPerHour, bounty.timeBetweenRetryingBounties,
                bounty.timeBetweenSuccesfulBounties, bounty.bountiesPerRound, bounty.spawnAfterHour, bounty.rewardMultiplier));
            // Four entries: Nutcracker, Butler, Lurker and Shrieker. The bestiary enemy named
            // NutcrackerEnemy adds no fifth.
            Assert.Equal(4, manager.enemyHealthDictionary.Count);
            Assert.Equal((3, 5), (manager.enemyHealthDictionary["Nutcracker"], manager.enemyHealthDictionary["Butler"]));
        }

        [Fact]
        public void ChangedSettingsReachTheManagersAtOnce()
        {
            var manager = KillableEnemyManager.Instance;
            // Binding an existing key returns the entry already bound, so setting Value below
            // changes the live setting.
            var health = Config.Bind("Enemy Health", "Nutcracker Health", 3, "");
            var perHour = Config.Bind("Bounty Settings", "Rarity per hour", 50, "");
            try
            {
                health.Value = 7;
                perHour.Value = 20;

                Assert.Equal(7, manager.enemyHealthDictionary["Nutcracker"]);
                Assert.Equal(5, manager.enemyHealthDictionary["Butler"]);
                Assert.Equal(20, BountyManager.Instance.chanceToSpawnPerHour);
                // The new value must also be written to the file on disk, not only held in memory.
                Assert.Contains("Nutcracker Health = 7", File.ReadAllText(Path.Combine(fixture.Host.Folder, "BepInEx", "config", "KillThemAll.Main.cfg")));
            }
            finally
            {
                // Restored to the values other tests in the collection expect.
                health.Value = 3;
                perHour.Value = 50;
            }
        }

        [Fact]
        public void StartingEnemiesBecomeKillableWithTheirConfiguredHealth()
        {
            var nutcracker = fixture.Host.SpawnEnemy(fixture.Host.NutcrackerPrefab, Vector3.zero);
            var butler = fixture.Host.SpawnEnemy(fixture.Host.ButlerPrefab, Vector3.zero);
            var manager = KillableEnemyManager.Instance;

            var killable = nutcracker.GetComponent<KillableEnemy>();
            // Nutcracker health 3 with multiplier 3 gives reward 3 × 3 = 9; below, Butler's 5
            // gives 5 × 3 = 15.
            Assert.Equal((3, 3, 9), (killable.StartingHealth, killable.CurrentHealth, killable.Reward));
            Assert.Equal(nutcracker.NetworkObjectId, killable.NetworkObjectId);
            // CollisionAIObject must be the child holding EnemyAICollisionDetect.
            Assert.Same(nutcracker.GetComponentInChildren<EnemyAICollisionDetect>().gameObject, killable.CollisionAIObject);
            // The manager keeps maps in both directions between network id and enemy.
            Assert.Same(nutcracker, manager.NetworkObjectIDToEnemyAI[nutcracker.NetworkObjectId]);
            Assert.Equal(nutcracker.NetworkObjectId, manager.EnemyAIToNetworkObjectID[nutcracker]);
            Assert.Equal((5, 15), (butler.GetComponent<KillableEnemy>().StartingHealth, butler.GetComponent<KillableEnemy>().Reward));
            nutcracker.NetworkObject.Despawn();
            butler.NetworkObject.Despawn();
        }

        [Fact]
        public void EnemyMissedAtStartBecomesKillableOnUpdate()
        {
            // Spawned directly instead of through Host.SpawnEnemy; the test then relies on the
            // Update message to add the KillableEnemy.
            var enemy = Object.Instantiate(fixture.Host.ButlerPrefab, Vector3.zero, Quaternion.identity);
            enemy.GetComponent<Unity.Netcode.NetworkObject>().Spawn();

            enemy.SendMessage("Update");

            Assert.Equal(5, enemy.GetComponent<KillableEnemy>().StartingHealth);
            enemy.GetComponent<Unity.Netcode.NetworkObject>().Despawn();
        }

        [Fact]
        public void ClosestNameWinsAndNonPositiveHealthKeepsTheFallback()
        {
            var lurker = Config.Bind("Enemy Health", "Lurker Health", 3, "");
            var shrieker = Config.Bind("Enemy Health", "Shrieker Health", 3, "");
            try
            {
                lurker.Value = 8;
                shrieker.Value = 0;

                // "LurkEnemy" has no exact entry, so it must take the closest name, Lurker, and
                // its 8.
                var closest = Spawn("LurkEnemy");
                // Shrieker is set to 0; the test expects 8, the same value as Lurker, rather than
                // 0.
                var unhealthy = Spawn("Shrieker");
                // "Qq" must match nothing: it gets no KillableEnemy and no map entry.
                var unknown = Spawn("Qq");

                Assert.Equal(8, closest.GetComponent<KillableEnemy>().StartingHealth);
                Assert.Equal(8, unhealthy.GetComponent<KillableEnemy>().CurrentHealth);
                Assert.False(unknown.GetComponent<KillableEnemy>());
                Assert.False(KillableEnemyManager.Instance.NetworkObjectIDToEnemyAI.ContainsKey(unknown.NetworkObjectId));
                foreach (var enemy in new[] { closest, unhealthy, unknown })
                    enemy.NetworkObject.Despawn();
            }
            finally
            {
                lurker.Value = 3;
                shrieker.Value = 3;
            }
        }

        [Fact]
        public void ClientDoesNotMakeEnemiesKillable()
        {
            // Utils.isHost is static, so it is reset in finally to keep later tests running as
            // host.
            Utils.isHost = false;
            try
            {
                var enemy = fixture.Host.SpawnEnemy(fixture.Host.ButlerPrefab, Vector3.zero);
                enemy.gameObject.SendMessage("Update");
                Assert.False(enemy.GetComponent<KillableEnemy>());
                enemy.NetworkObject.Despawn();
            }
            finally
            {
                Utils.isHost = true;
            }
        }
    }
}
