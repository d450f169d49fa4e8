/*
 * Checks when bounty enemies spawn during a round, where they appear, what they pay and how they
 * are announced and recorded. The constructor ends the previous round, turns enemy spawning on and
 * writes the bounty settings; each test then moves the time of day hour by hour, runs one frame
 * per step and counts the bounty enemies in the scene. Because xUnit makes a new instance per test
 * and all tests in the "Game" collection share one host, Dispose turns spawning off, ends the
 * round again and despawns every bounty left, so none leaks into the next test.
 */
using System;
using System.Linq;
using Example;
using KillThemAll.Managers;
using KillThemAll.Models;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class BountyTests : IDisposable
    {
        private readonly HostFixture fixture;
        /// <summary>
        /// Looked up when each test instance is made; if the HUD path is missing or inactive, Find
        /// gives null and construction fails on the transform access.
        /// </summary>
        private readonly Transform top = GameObject.Find("Systems/UI/Canvas/IngamePlayerHUD/topNotificationParent").transform;

        public BountyTests(HostFixture fixture)
        {
            this.fixture = fixture;
            // Ending the round first resets the kill list and the per-round bounty draw, so each
            // test starts from a fresh round whatever the previous test left.
            RoundManager.Instance.DespawnPropsAtEndOfRound();
            RoundManager.Instance.isSpawningEnemies = true;
            // Together these make both draws succeed and allow a bounty from hour 11, one per
            // round, four hours apart, waiting two hours after a failed draw; the tests change
            // single values and check these effects.
            Bounty("Rarity per round", 100);
            Bounty("Rarity per hour", 100);
            Bounty("Spawn after specific hour", 11);
            Bounty("Bounties per round", 1);
            Bounty("Time between next bounty", 4);
            Bounty("Retry per failed bounty", 2);
        }

        public void Dispose()
        {
            RoundManager.Instance.isSpawningEnemies = false;
            RoundManager.Instance.DespawnPropsAtEndOfRound();
            // Despawned through the network object so the host's spawn records and the managers'
            // maps are cleared too, not only the scene.
            foreach (var bounty in Bounties())
                bounty.EnemyAI.NetworkObject.Despawn();
        }

        private static void Bounty(string key, int value) => HostFixture.Set("Bounty Settings", key, value);

        private static KillableEnemy[] Bounties() =>
            UnityEngine.Object.FindObjectsByType<KillableEnemy>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Where(k => k.isBounty).ToArray();

        /// <summary>One frame in the middle of the given hour of the round.</summary>
        private void At(int hour)
        {
            // Treats the round as 18 hours starting at 6:00 and aims at the middle of the hour:
            // hour 12 gives (12.5 − 6) / 18 = 6.5 / 18 ≈ 0.361.
            TimeOfDay.Instance.normalizedTimeOfDay = (hour - 5.5f) / 18;
            fixture.Host.Frame();
        }

        /// <summary>
        /// Only the name, prefab and outside flag are set; every other field of the entry keeps its
        /// default.
        /// </summary>
        private static SpawnableEnemyWithRarity Listed(string name, GameObject prefab, bool outside = false) =>
            new SpawnableEnemyWithRarity { enemyType = new EnemyType { enemyName = name, enemyPrefab = prefab, isOutsideEnemy = outside } };

        [Fact]
        public void BountiesSpawnFromTheMoonsListsAndAreAnnounced()
        {
            // The giant's prefab is listed twice, under "Lasso" inside and "ForestGiant" outside,
            // and the Nutcracker appears in both lists, so the next assert can check how repeats
            // are handled.
            var giant = GameHost.EnemyPrefab<EnemyAI>("ForestGiant").gameObject;
            var moon = new SelectableLevel();
            moon.Enemies.AddRange(new[] { Listed("Nutcracker", fixture.Host.NutcrackerPrefab), Listed("Lasso", giant), Listed("Butler", fixture.Host.ButlerPrefab) });
            moon.OutsideEnemies.AddRange(new[] { Listed("ForestGiant", giant, true), Listed("Nutcracker", fixture.Host.NutcrackerPrefab) });
            var otherMoon = new SelectableLevel();
            otherMoon.Enemies.Add(Listed("Butler", fixture.Host.ButlerPrefab));
            var terminal = new GameObject("Terminal").AddComponent<Terminal>();
            terminal.moonsCatalogueList = new[] { moon, otherMoon };
            fixture.Host.Start(terminal.gameObject);

            // Expected: each enemy once, inside entries first and then outside ones, with the
            // repeated Nutcracker and the other moon's Butler not added again and the "Lasso"
            // entry absent.
            Assert.Equal(new[] { "Nutcracker", "Butler", "ForestGiant" }, SpawnEnemyManager.listOfSpawnableEnemies.Select(e => e.name));
            Assert.Same(terminal, BountyManager.Instance.terminal);

            Bounty("Bounties per round", 2);
            // A fixed seed makes every random draw below repeatable, so the choice of enemies
            // checked later stays the same.
            UnityEngine.Random.InitState(3);
            // Trace: hour 10 is before the spawn hour 11, so 0; hour 12 spawns the first; hour 15
            // is only three hours later, so still 1; hour 16 is four hours after 12, so 2; hour 21
            // stays 2 because the round's limit was raised to 2.
            foreach (var (hour, count) in new[] { (10, 0), (12, 1), (15, 1), (16, 2), (21, 2) })
            {
                At(hour);
                Assert.Equal(count, Bounties().Length);
            }

            var bounties = Bounties();
            // Each bounty is matched to its catalogue entry by the prefab name plus the "(Clone)"
            // suffix that Instantiate adds.
            var names = bounties.Select(b => SpawnEnemyManager.listOfSpawnableEnemies.Single(e => e.prefab.name + "(Clone)" == b.name)).ToList();
            // With seed 3 the first bounty is an outside enemy and the second an inside one; the
            // stub's FindObjectsByType returns objects in creation order.
            Assert.Equal(new[] { true, false }, names.Select(e => e.isOutside));
            for (int i = 0; i < 2; i++)
            {
                // Outside bounties are expected at the first outside AI node, inside ones at the
                // floor node of the first vent.
                var node = names[i].isOutside ? RoundManager.Instance.outsideAINodes[0].transform : RoundManager.Instance.allEnemyVents[0].floorNode;
                Assert.Equal(node.position, bounties[i].transform.position);
                // For the Nutcracker, which starts with 3 health, this gives 3 × 3 × 4 = 36, the
                // value the kill notice below shows.
                Assert.Equal(bounties[i].StartingHealth * 3 * 4, bounties[i].Reward);
                Assert.Equal("BountyAura(Clone)", bounties[i].transform.GetChild(bounties[i].transform.childCount - 1).name);
            }
            // The newest notice is the last child; its first three children hold the title, the
            // target line and the reward line.
            var notice = top.GetChild(top.childCount - 1);
            Assert.Equal(new[] { "BOUNTY HAS AWOKEN", "Find and kill Nutcracker", $"The Company will reward with {bounties[1].Reward} for its tomb!" },
                Enumerable.Range(0, 3).Select(i => notice.GetChild(i).GetComponent<TMPro.TMP_Text>().text));

            // Force 10 is more than the Nutcracker's 3 health, so this kills the inside bounty and
            // posts a side notice.
            bounties[1].EnemyAI.HitEnemy(10, fixture.Host.Player);
            var side = GameObject.Find("Systems/UI/Canvas/IngamePlayerHUD/TopLeftCorner/Self/SideNotificationParent").transform;
            var killed = side.GetChild(side.childCount - 1);
            Assert.Equal(new[] { "BOUNTY NUTCRACKER KILLED", "Employee stompped it 6 feet down!", "The Company values it at 36" },
                Enumerable.Range(0, 3).Select(i => killed.GetChild(i).GetComponent<TMPro.TMP_Text>().text));
            Assert.True(BountyManager.Instance.enemyKilledList.Last().wasBounty);

            // Ending the round empties the kill list and starts the per-round count again, so hour
            // 12 can spawn once more.
            RoundManager.Instance.DespawnPropsAtEndOfRound();
            Assert.Empty(BountyManager.Instance.enemyKilledList);
            At(12);
            Assert.Equal(2, Bounties().Length);
        }

        [Fact]
        public void RoundChanceIsDrawnOncePerRound()
        {
            // A per-round rarity of 0 makes the round's draw fail at hour 12; raising it to 100 at
            // hour 13 changes nothing because that draw is not repeated until the round is reset.
            Bounty("Rarity per round", 0);
            UnityEngine.Random.InitState(1);
            At(12);
            Bounty("Rarity per round", 100);
            At(13);
            Assert.Empty(Bounties());

            RoundManager.Instance.DespawnPropsAtEndOfRound();
            At(13);
            Assert.Single(Bounties());
        }

        [Fact]
        public void FailedHourlyDrawWaitsTheRetryHours()
        {
            // The hourly draw fails at hour 12; after raising it to 100, hour 13 is still inside
            // the two-hour retry wait and stays empty, while hour 14 spawns one.
            Bounty("Rarity per hour", 0);
            UnityEngine.Random.InitState(1);
            At(12);
            Bounty("Rarity per hour", 100);
            At(13);
            Assert.Empty(Bounties());

            At(14);
            Assert.Single(Bounties());
        }
    }
}
