/*
 * Covers tomb scrap, which drops when the local player kills an enemy. Each tomb is saved as a
 * JSON Tomb record, keyed by save file name and id, joined with "|" in the TombSaveEntry config
 * value. It is loaded back onto fresh tomb prefabs, pruned when gone or loaded, dropped with its
 * save file, and sent to joining clients. The constructor clears leftover tombs and selects
 * LCSaveFile1, since xUnit builds a new instance for each test on the shared host.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using KillThemAll;
using KillThemAll.Extras;
using KillThemAll.Managers;
using KillThemAll.Network;
using Newtonsoft.Json;
using Unity.Netcode;
using UnityEngine;
using Xunit;

namespace Tests
{
    [Collection("Game")]
    public class TombTests
    {
        private readonly HostFixture fixture;

        public TombTests(HostFixture fixture)
        {
            this.fixture = fixture;
            // Leftover tombs would upset Tombs().Last() and the list of sent ids.
            foreach (var tomb in Tombs())
                tomb.NetworkObject.Despawn();
            GameNetworkManager.Instance.currentSaveFileName = "LCSaveFile1";
        }

        private static ConfigEntry<string> Store => global::KillThemAll.KillThemAll.instance.TombSaveEntry;

        private static TombScrap[] Tombs() => Object.FindObjectsByType<TombScrap>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);

        /// <summary>A tomb from a kill by the local player, given the id of our own.</summary>
        private TombScrap Kill(int id, float x = 0)
        {
            // Ten damage is more than the Butler's configured health of 5, so the hit kills and
            // drops a tomb; x keeps tombs apart.
            fixture.Host.SpawnEnemy(fixture.Host.ButlerPrefab, new Vector3(x, 0, 0)).HitEnemy(10, fixture.Host.Player);
            var tomb = Tombs().Last();
            // A fixed id makes the stored JSON predictable.
            tomb.id = id;
            return tomb;
        }

        /// <summary>
        /// Builds the expected stored text with the same Tomb model and serializer.
        /// </summary>
        private static string Json(TombScrap tomb, string file) =>
            JsonConvert.SerializeObject(new Tomb(file, tomb.id, tomb.meshIndex, tomb.matIndex, tomb.enemyName, tomb.playerName));

        private static TombScrap Loaded(int id)
        {
            var tomb = Object.Instantiate(KillableEnemyManager.Instance.enemyTomb.spawnPrefab, Vector3.zero, Quaternion.identity);
            tomb.GetComponent<NetworkObject>().Spawn();
            // Acts like the game restoring a saved ship item with this id onto a fresh tomb.
            tomb.GetComponent<TombScrap>().LoadItemSaveData(id);
            return tomb.GetComponent<TombScrap>();
        }

        [Fact]
        public void TombsAreSavedLoadedCleanedAndDeletedWithTheirSaveFile()
        {
            Store.Value = "";
            var (first, second) = (Kill(11), Kill(12));
            var (a, b) = (Json(first, "LCSaveFile1"), Json(second, "LCSaveFile1"));
            GameNetworkManager.Instance.SaveItemsInShip();
            // Saving twice must not duplicate entries: the store holds exactly a|b.
            GameNetworkManager.Instance.SaveItemsInShip();
            Assert.Equal(a + "|" + b, Store.Value);
            Assert.Equal(11, first.GetItemDataToSave());

            GameNetworkManager.Instance.currentSaveFileName = "LCSaveFile2";
            var other = Kill(1);
            var c = Json(other, "LCSaveFile2");
            // Entries of another save file are kept and the new one is appended: a|b|c.
            GameNetworkManager.Instance.SaveItemsInShip();
            Assert.Equal(a + "|" + b + "|" + c, Store.Value);

            GameNetworkManager.Instance.currentSaveFileName = "LCSaveFile1";
            second.NetworkObject.Despawn();
            other.NetworkObject.Despawn();
            GameNetworkManager.Instance.SaveItemsInShip();
            // b is dropped because its tomb is gone, but c stays although its tomb is gone too:
            // saving prunes only the current save file's entries.
            Assert.Equal(a + "|" + c, Store.Value);

            // The game restarts: the loader reads the config file again and the game loads the saved items.
            first.NetworkObject.Despawn();
            var path = Path.Combine(fixture.Host.Folder, "BepInEx", "config", "KillThemAll.Main.cfg");
            // A new ConfigFile on the same path acts as a restart; the value must come back from
            // disk unchanged.
            global::KillThemAll.KillThemAll.instance.TombSaveEntry = new ConfigFile(path).Bind("!IGNORE THIS!", "Tomb Saving", "", "DO NOT DELETE");
            Assert.Equal(a + "|" + c, Store.Value);
            var loaded = Loaded(11);
            Assert.Equal(("Butler", "Employee", first.meshIndex, first.matIndex), (loaded.enemyName, loaded.playerName, loaded.meshIndex, loaded.matIndex));
            Assert.True(loaded.scrapPersistedThroughRounds && loaded.isInShipRoom && loaded.enabled);
            Assert.Same(loaded.itemProperties.meshVariants[first.meshIndex], loaded.GetComponent<MeshFilter>().mesh);
            // Loading id 11 restores first's data and removes its entry, leaving only c.
            Assert.Equal(c, Store.Value);
            // Id 1 exists only under LCSaveFile2 and 404 nowhere, so both tombs stay empty and the
            // store is unchanged.
            foreach (var notStored in new[] { Loaded(1), Loaded(404) })
            {
                Assert.Equal("", notStored.enemyName);
                notStored.NetworkObject.Despawn();
            }
            Assert.Equal(c, Store.Value);

            loaded.id = 21;
            GameNetworkManager.Instance.SaveItemsInShip();
            var d = Json(loaded, "LCSaveFile1");
            // Saving a tomb with a new id appends d for LCSaveFile1.
            Assert.Equal(c + "|" + d, Store.Value);
            var button = new GameObject("Delete file 1").AddComponent<DeleteFileButton>();
            button.DeleteFile();
            Object.Destroy(button.gameObject);
            // Deleting removes d, the LCSaveFile1 entry, keeps c, and the file on disk must show
            // the same value.
            Assert.Equal(c, Store.Value);
            Assert.Contains("Tomb Saving = " + c + "\n", File.ReadAllText(path));
        }

        private static readonly List<ulong> sent = new List<ulong>();

        /// <summary>
        /// A void Harmony prefix lets the RPC still run; the parameter name must match the RPC's
        /// own for Harmony to pass it in.
        /// </summary>
        private static void Sent(ulong tombScrap_Id) => sent.Add(tombScrap_Id);

        [Fact]
        public void JoiningPlayerGetsEveryTombAndOnlyEmptyTombsTakeIt()
        {
            var (first, second) = (Kill(31), Kill(32));
            new Harmony("Tests.Sent").Patch(AccessTools.Method(typeof(TombScrapEmitter), "SendTombDataSaveClientRpc"), new HarmonyMethod(typeof(TombTests), nameof(Sent)));
            sent.Clear();

            // Client 1 joining must make the host send each tomb once, in order, first then
            // second.
            StartOfRound.Instance.OnClientConnect(1);

            Assert.Equal(new[] { first.NetworkObjectId, second.NetworkObjectId }, sent);
            // Sending leaves the host's own tomb data unchanged.
            Assert.Equal(("Butler", "Employee"), (first.enemyName, first.playerName));

            var empty = Object.Instantiate(KillableEnemyManager.Instance.enemyTomb.spawnPrefab, Vector3.zero, Quaternion.identity).GetComponent<TombScrap>();
            empty.NetworkObject.Spawn();
            var emitter = fixture.Host.Player.GetComponent<TombScrapEmitter>();
            emitter.SendTombDataSaveClientRpc(empty.NetworkObjectId, "Nutcracker", "Employee", 2, 1);
            // The tomb already holds data from the first call, so this second call must be
            // ignored.
            emitter.SendTombDataSaveClientRpc(empty.NetworkObjectId, "Butler", "Someone", 0, 0);

            Assert.Equal(("Nutcracker", "Employee", 2, 1), (empty.enemyName, empty.playerName, empty.meshIndex, empty.matIndex));
            // The enemy name also shows on the nested label text.
            Assert.Equal("Nutcracker", empty.transform.GetChild(1).GetChild(0).GetChild(0).GetComponent<TMPro.TMP_Text>().text);
            Assert.True(empty.enabled && empty.isInShipRoom);
        }

        [Fact]
        public void TombComingToRestShowsTheDropEffectOnce()
        {
            // x = -7 lets the effect be found by its position.
            var tomb = Kill(41, -7);
            var floor = tomb.transform.position;
            fixture.Host.Frame();
            // Two frames let the tomb come to rest; one Smoke effect must appear 0.5 below it, and
            // the tomb must not move.
            fixture.Host.Frame();

            Assert.Single(Object.FindObjectsByType<VfxDespawn>(FindObjectsInactive.Exclude, FindObjectsSortMode.None),
                e => e.name == "Smoke(Clone)" && e.transform.position.x == -7 && e.transform.position.y == floor.y - 0.5f);
            Assert.Equal(floor, tomb.transform.position);
        }
    }
}
