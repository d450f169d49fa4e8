/*
 * Checks combat through the shared game host: each test spawns an enemy from a prefab, hits it
 * with HitEnemy and asserts on its health, the hit-marker animation, the player's sound, the kill
 * record, HUD notices, dropped items and the tomb. The constructor switches the four feedback
 * settings back on for every test, since xUnit makes a new instance per test and some tests switch
 * them off. Hit clears the player's sound and the hit-marker state first, so each assert sees only
 * that hit's effect. Each test that leaves an enemy alive despawns it, so later tests sharing the
 * host start clean.
 */
using System.Linq;
using KillThemAll.Extras;
using KillThemAll.Managers;
using KillThemAll.Models;
using KillThemAll.Network;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class CombatTests
    {
        private readonly HostFixture fixture;

        public CombatTests(HostFixture fixture)
        {
            this.fixture = fixture;
            foreach (var key in new[] { "Hit Marker", "Hit Marker Sound Effect", "Player Reaction", "Enemy Death Effect" })
                HostFixture.Set("KillThemAll", key, true);
        }

        /// <summary>
        /// The player's movement audio is where the hit sound is expected to play.
        /// </summary>
        private AudioSource PlayerAudio => fixture.Host.Player.movementAudio;
        /// <summary>
        /// Created when the player connects; PlayerConnectMakesTheHudOnce checks that it is the
        /// hit-marker image's animator.
        /// </summary>
        private Animator Hitmark => KillableEnemyManager.Instance.playerHitmarkAnimator;

        private static Transform Find(string path) => GameObject.Find("Systems/UI/Canvas/" + path).transform;

        /// <summary>
        /// The bool conversion skips destroyed objects, so only live spawned objects with this
        /// exact name are returned.
        /// </summary>
        private static GameObject[] Spawned(string name) =>
            NetworkManager.Singleton.SpawnManager.SpawnedObjects.Values.Where(o => o && o.name == name).Select(o => o.gameObject).ToArray();

        /// <summary>
        /// The stub's isPlaying only changes on PlayOneShot and Stop, and currentState only on
        /// Play, so both must be cleared before the hit or an earlier one would still show.
        /// </summary>
        private void Hit(EnemyAI enemy, int force)
        {
            PlayerAudio.Stop();
            Hitmark.currentState = null;
            enemy.HitEnemy(force, fixture.Host.Player, true);
        }

        [Fact]
        public void PlayerHitShowsHitmarkerAndTakesHealth()
        {
            // A Butler starts with 5 health, so a hit of force 2 leaves 3.
            var enemy = fixture.Host.SpawnEnemy(fixture.Host.ButlerPrefab, Vector3.zero);

            Hit(enemy, 2);

            Assert.True(PlayerAudio.isPlaying);
            Assert.Equal("HitmarkAnim", Hitmark.currentState);
            Assert.Equal(3, enemy.GetComponent<KillableEnemy>().CurrentHealth);

            PlayerAudio.Stop();
            // A hit with no player is expected to do nothing: no sound and no loss of health.
            enemy.HitEnemy(1, null, true);

            Assert.False(PlayerAudio.isPlaying);
            Assert.Equal(3, enemy.GetComponent<KillableEnemy>().CurrentHealth);
            enemy.NetworkObject.Despawn();
        }

        [Fact]
        public void OnlyTheHostAppliesDamage()
        {
            var enemy = fixture.Host.SpawnEnemy(fixture.Host.ButlerPrefab, Vector3.zero);
            // Utils.isHost is static and shared by all tests, so the finally block restores it
            // even if the hit throws.
            Utils.isHost = false;
            try
            {
                Hit(enemy, 1);
            }
            finally
            {
                Utils.isHost = true;
            }

            // A non-host still shows the hit marker, but the Butler keeps all 5 health.
            Assert.Equal("HitmarkAnim", Hitmark.currentState);
            Assert.Equal(5, enemy.GetComponent<KillableEnemy>().CurrentHealth);
            enemy.NetworkObject.Despawn();
        }

        [Fact]
        public void NutcrackerKilledByHitsDropsLootTombAndNotice()
        {
            // With the hit-marker sound off, the player sound checked after the kill comes from
            // the kill itself, with Player Reaction still on.
            HostFixture.Set("KillThemAll", "Hit Marker Sound Effect", false);
            // Placed at x = 10 so the tomb's facing can be checked against a known direction
            // further down.
            var enemy = fixture.Host.SpawnEnemy(fixture.Host.NutcrackerPrefab, new Vector3(10, 0, 0));
            var id = enemy.NetworkObjectId;
            var killable = enemy.GetComponent<KillableEnemy>();
            var collision = enemy.GetComponentInChildren<EnemyAICollisionDetect>();
            var side = Find("IngamePlayerHUD/TopLeftCorner/Self/SideNotificationParent");
            // Counts are taken first because the shared host keeps notices and kills from earlier
            // tests; the asserts compare against these.
            int notices = side.childCount, kills = BountyManager.Instance.enemyKilledList.Count;

            // The Nutcracker starts with 3 health: hits of force 1 leave 2 and then 1, with no
            // death, no disabled collision and no new notice.
            for (int health = 2; health > 0; health--)
            {
                Hit(enemy, 1);
                Assert.Equal(health, killable.CurrentHealth);
                Assert.False(enemy.isEnemyDead);
                Assert.True(collision.enabled);
                Assert.Equal(notices, side.childCount);
            }
            // Plays a creature sound so the test can check that the killing hit stops it.
            enemy.creatureSFX.PlayOneShot(null, 1);
            Hit(enemy, 1);

            Assert.Equal(0, killable.CurrentHealth);
            Assert.False(collision.enabled);
            Assert.True(enemy.isEnemyDead);
            Assert.False(enemy.creatureSFX.isPlaying);
            Assert.True(PlayerAudio.isPlaying);
            // The Nutcracker drops one shotgun and two ammo items, placed under the round's scrap
            // container.
            Assert.Single(Spawned("ShotgunItem(Clone)"));
            Assert.Equal(2, Spawned("GunAmmo(Clone)").Length);
            Assert.Same(RoundManager.Instance.spawnedScrapContainer, Spawned("ShotgunItem(Clone)")[0].transform.parent);
            var killed = BountyManager.Instance.enemyKilledList.Last();
            // An ordinary Nutcracker kill is worth 9, against 36 for the bounty Nutcracker in
            // BountyTests.
            Assert.Equal((kills + 1, "Nutcracker", "Employee", false, 9), (BountyManager.Instance.enemyKilledList.Count, killed.name, killed.killerName, killed.wasBounty, killed.reward));
            var notice = side.GetChild(side.childCount - 1);
            Assert.Equal("Employee killed Nutcracker", notice.GetChild(1).GetComponent<TMPro.TMP_Text>().text);
            Assert.Equal("The Company values its tomb at 9", notice.GetChild(2).GetComponent<TMPro.TMP_Text>().text);
            // The notice's first line is hidden for an ordinary kill; in a bounty kill notice it
            // carries the title.
            Assert.False(notice.GetChild(0).gameObject.activeSelf);
            Assert.Contains(Object.FindObjectsByType<VfxDespawn>(FindObjectsInactive.Exclude, FindObjectsSortMode.None), e => e.name == "Blood(Clone)");

            // Last is the newest tomb, because the stub returns objects in creation order.
            var tomb = Object.FindObjectsByType<TombScrap>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Last();
            Assert.True(tomb.enabled);
            Assert.Equal(("Nutcracker", "Employee", 9), (tomb.enemyName, tomb.playerName, tomb.scrapValue));
            // Mesh and material are taken from the item's variant arrays at the tomb's chosen
            // indices.
            Assert.Same(tomb.itemProperties.meshVariants[tomb.meshIndex], tomb.GetComponent<MeshFilter>().mesh);
            Assert.Same(tomb.itemProperties.materialVariants[tomb.matIndex], tomb.GetComponent<MeshRenderer>().material);
            // The name labels sit under the tomb's second child; its children 0 and 2 hold the
            // enemy's and the player's names.
            var labels = tomb.transform.GetChild(1).GetChild(0);
            Assert.Equal(("Nutcracker", "Employee"), (labels.GetChild(0).GetComponent<TMPro.TMP_Text>().text, labels.GetChild(2).GetComponent<TMPro.TMP_Text>().text));
            // Direction (-10, 0, 0) points from the enemy back to the origin: yaw atan2(-1, 0) =
            // -90°, giving y ≈ -0.707 and w ≈ 0.707; only y and w are compared, the parts a turn
            // about the vertical axis sets.
            var facing = Quaternion.LookRotation(new Vector3(-10, 0, 0));
            Assert.Equal((facing.y, facing.w), (tomb.transform.rotation.y, tomb.transform.rotation.w));

            // After the kill the enemy is destroyed and its id is gone from the spawn manager and
            // from both of the enemy manager's maps.
            Assert.False(enemy);
            Assert.False(NetworkManager.Singleton.SpawnManager.SpawnedObjects.ContainsKey(id));
            Assert.False(KillableEnemyManager.Instance.NetworkObjectIDToEnemyAI.ContainsKey(id));
            Assert.DoesNotContain(KillableEnemyManager.Instance.EnemyAIToNetworkObjectID.Values, v => v == id);
        }

        [Fact]
        public void ButlerKilledDropsKnifeAndDeadEnemyTakesNoMoreDamage()
        {
            var enemy = fixture.Host.SpawnEnemy(fixture.Host.ButlerPrefab, Vector3.zero);
            var killable = enemy.GetComponent<KillableEnemy>();
            int knives = Spawned("KnifeItem(Clone)").Length, kills = BountyManager.Instance.enemyKilledList.Count;

            // Force 4 leaves 1 of the Butler's 5 health; force 10 then kills it, and the later
            // DoDamage must neither take health below 0 nor drop a second knife or record a second
            // kill.
            Hit(enemy, 4);
            Assert.Equal(1, killable.CurrentHealth);
            Hit(enemy, 10);
            killable.DoDamage(1, fixture.Host.Player.NetworkObjectId);

            Assert.Equal(0, killable.CurrentHealth);
            Assert.Equal(knives + 1, Spawned("KnifeItem(Clone)").Length);
            Assert.Equal(kills + 1, BountyManager.Instance.enemyKilledList.Count);
        }

        [Fact]
        public void MessagesAboutObjectsNoLongerSpawnedAreDropped()
        {
            var player = fixture.Host.Player;
            var enemy = fixture.Host.SpawnEnemy(fixture.Host.ButlerPrefab, Vector3.zero);
            var gone = fixture.Host.SpawnEnemy(fixture.Host.ButlerPrefab, Vector3.zero);
            var goneId = gone.NetworkObjectId;
            gone.NetworkObject.Despawn();
            var tomb = Object.Instantiate(KillableEnemyManager.Instance.enemyTomb.spawnPrefab, Vector3.zero, Quaternion.identity).GetComponent<TombScrap>();
            tomb.NetworkObject.Spawn();

            // Each call below names the despawned enemy's id in one slot; the live enemy must stay
            // alive with its full 5 health afterwards.
            gone.HitEnemy(1, player);
            player.GetComponent<KillableEnemyEmitter>().DoDamageClientRpc(enemy.NetworkObjectId, goneId, 1);
            player.GetComponent<KillableEnemyEmitter>().DoKillClientRpc(enemy.NetworkObjectId, goneId);
            player.GetComponent<TombScrapEmitter>().SpawnTombClientRpc(enemy.NetworkObjectId, player.NetworkObjectId, goneId, 9, 0, 0);
            player.GetComponent<TombScrapEmitter>().SpawnTombClientRpc(goneId, player.NetworkObjectId, tomb.NetworkObjectId, 9, 0, 0);

            Assert.False(enemy.isEnemyDead);
            Assert.Equal(5, enemy.GetComponent<KillableEnemy>().CurrentHealth);
            Assert.Equal(("Employee", 9), (tomb.playerName, tomb.scrapValue));
            enemy.NetworkObject.Despawn();
            tomb.NetworkObject.Despawn();
        }

        [Fact]
        public void KillWithHitMarkerAndReactionOffIsSilent()
        {
            // With the hit marker, its sound and the player reaction all off, a kill must leave
            // the player silent and the hit-marker animator untouched.
            HostFixture.Set("KillThemAll", "Hit Marker", false);
            HostFixture.Set("KillThemAll", "Hit Marker Sound Effect", false);
            HostFixture.Set("KillThemAll", "Player Reaction", false);
            var enemy = fixture.Host.SpawnEnemy(fixture.Host.ButlerPrefab, Vector3.zero);

            Hit(enemy, 5);

            Assert.True(enemy.isEnemyDead);
            Assert.False(PlayerAudio.isPlaying);
            Assert.Null(Hitmark.currentState);
        }

        [Fact]
        public void PlayerConnectMakesTheHudOnce()
        {
            // Connecting a second time must not build the HUD again: there is still exactly one
            // hit-marker image and one child under Self.
            fixture.Host.Player.ConnectClientToPlayerObject();

            var cursorCanvas = Find("PlayerCursor");
            Assert.Single(Enumerable.Range(0, cursorCanvas.childCount), i => cursorCanvas.GetChild(i).name == "HitmarkImg(Clone)");
            Assert.Same(Hitmark, GameObject.Find("Systems/UI/Canvas/PlayerCursor/HitmarkImg(Clone)").GetComponent<Animator>());
            Assert.Equal(1, Find("IngamePlayerHUD/TopLeftCorner/Self").childCount);
            Assert.True(GameObject.Find("Systems/UI/Canvas/IngamePlayerHUD/topNotificationParent"));
        }

        [Fact]
        public void NoticeAndEffectsAreGoneAfterTheirTime()
        {
            var enemy = fixture.Host.SpawnEnemy(fixture.Host.ButlerPrefab, Vector3.zero);
            Hit(enemy, 5);
            var side = Find("IngamePlayerHUD/TopLeftCorner/Self/SideNotificationParent");
            var notice = side.GetChild(side.childCount - 1).gameObject;
            var effect = Object.FindObjectsByType<VfxDespawn>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Last().gameObject;

            // Frames runs the host for the given seconds at the stub's 0.02 s per frame: the
            // effect is still there at 2.9 s and gone by 3.1 s; the notice plays its end animation
            // at 4.6 s and is gone by 5.1 s.
            fixture.Host.Frames(2.9f);
            Assert.True(effect);
            fixture.Host.Frames(0.2f);
            Assert.False(effect);
            fixture.Host.Frames(1.5f);
            Assert.True(notice);
            Assert.Equal("NotificationEnd", notice.GetComponent<Animator>().currentState);
            fixture.Host.Frames(0.5f);
            Assert.False(notice);
        }
    }
}
