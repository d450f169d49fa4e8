// The example host: it does the mod loader's part (loading every [BepInPlugin] type of both plug-in
// assemblies) and the game's part (starting the stand-in game as the game would), and no more.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

namespace Example
{
    public class GameHost
    {
        /// <summary>
        /// Loaded in this order, so the first assembly's plug-ins are made before the second's.
        /// </summary>
        private static readonly string[] PluginAssemblies = { "SilentLandmines", "KillThemAll" };

        /// <summary>
        /// Objects already sent Start; Start and Frame check it, so no object is sent Start twice.
        /// </summary>
        private readonly HashSet<GameObject> started = new HashSet<GameObject>();

        public string Folder { get; }
        public PlayerControllerB Player { get; private set; }
        public GameObject NutcrackerPrefab { get; private set; }
        public GameObject ButlerPrefab { get; private set; }

        /// <summary>Makes the loader's config folder under folder, which becomes the working folder.</summary>
        public GameHost(string folder)
        {
            Folder = folder;
            Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config"));
            // Needed before LoadPlugins: each plug-in's constructor builds its config path from
            // Environment.CurrentDirectory.
            Environment.CurrentDirectory = folder;
        }

        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each run starts in a new folder
        /// with no saved config.
        /// </summary>
        public static string FreshFolder() => Path.Combine(Path.GetTempPath(), "mods-example-" + Guid.NewGuid().ToString("N"));

        /// <summary>As the loader does: a GameObject for each plug-in type, which wakes it.</summary>
        public void LoadPlugins()
        {
            // Types are picked by the BepInPlugin attribute alone, each on its own GameObject
            // named by its full type name.
            foreach (var name in PluginAssemblies)
                foreach (var type in Assembly.Load(name).GetTypes().Where(t => t.GetCustomAttribute<BepInPlugin>() != null))
                    new GameObject(type.FullName).AddComponent(type);
        }

        /// <summary>Starts the network host and the game's objects in the order the game does.</summary>
        public void StartGame()
        {
            // First, because NetworkObject.Spawn reads NetworkManager.Singleton.SpawnManager,
            // which only StartHost sets.
            new GameObject("NetworkManager").AddComponent<NetworkManager>().StartHost();
            var gameNetworkManager = new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
            gameNetworkManager.currentSaveFileName = "LCSaveFile1";
            Start(gameNetworkManager.gameObject);

            Make("Systems/UI/Canvas/PlayerCursor/Cursor");
            Make("Systems/UI/Canvas/IngamePlayerHUD/TopLeftCorner/Self");
            var hud = new GameObject("HUDManager").AddComponent<HUDManager>();
            hud.Inventory.canvasGroup = Make("Systems/UI/Canvas/IngamePlayerHUD/Inventory").AddComponent<CanvasGroup>();

            var roundManager = new GameObject("RoundManager").AddComponent<RoundManager>();
            var vent = new GameObject("EnemyVent").AddComponent<EnemyVent>();
            // Make places only the last object of its path, so FloorNode is at (20, 0, 5) and the
            // outside node at (-40, 0, 60).
            vent.floorNode = Make("EnemyVent/FloorNode", new Vector3(20, 0, 5)).transform;
            roundManager.allEnemyVents = new[] { vent };
            roundManager.outsideAINodes = new[] { Make("OutsideAINode", new Vector3(-40, 0, 60)) };
            roundManager.spawnedScrapContainer = new GameObject("SpawnedScrap").transform;
            // Started only after its vents, outside node and scrap container are set.
            Start(roundManager.gameObject);
            // Not started here; the first Frame sends it Start, as it does to StartOfRound and the
            // player.
            new GameObject("TimeOfDay").AddComponent<TimeOfDay>();

            var startOfRound = new GameObject("StartOfRound").AddComponent<StartOfRound>();
            Player = new GameObject("Player").AddComponent<PlayerControllerB>();
            Player.playerUsername = "Employee";
            Player.movementAudio = Player.gameObject.AddComponent<AudioSource>();
            Player.gameObject.AddComponent<NetworkObject>().Spawn();
            startOfRound.allPlayerScripts = new[] { Player };
            startOfRound.localPlayerController = Player;
            // Spawned and placed in StartOfRound first, so code hooked on this call finds a
            // network id and the local player.
            Player.ConnectClientToPlayerObject();

            // An enemy prefab carries a NetworkObject, its AI component, two audio sources and a
            // Collision child; gun, shell and knife get only a NetworkObject.
            var nutcracker = EnemyPrefab<NutcrackerEnemyAI>("NutcrackerEnemy");
            nutcracker.gunPrefab = NetworkPrefab("ShotgunItem");
            nutcracker.shotgunShellPrefab = NetworkPrefab("GunAmmo");
            var butler = EnemyPrefab<ButlerEnemyAI>("ButlerEnemy");
            butler.knifePrefab = NetworkPrefab("KnifeItem");
            (NutcrackerPrefab, ButlerPrefab) = (nutcracker.gameObject, butler.gameObject);
            var moon = new SelectableLevel { name = "Experimentation" };
            moon.Enemies.Add(new SpawnableEnemyWithRarity { enemyType = new EnemyType { enemyName = "Nutcracker", enemyPrefab = NutcrackerPrefab } });
            moon.Enemies.Add(new SpawnableEnemyWithRarity { enemyType = new EnemyType { enemyName = "Butler", enemyPrefab = ButlerPrefab } });
            var terminal = new GameObject("Terminal").AddComponent<Terminal>();
            terminal.moonsCatalogueList = new[] { moon };
            Start(terminal.gameObject);
        }

        /// <summary>The engine's Start of an object, once.</summary>
        public void Start(GameObject gameObject)
        {
            // HashSet.Add is false for an object already in the set, so a repeated call sends
            // nothing.
            if (started.Add(gameObject))
                gameObject.SendMessage("Start");
        }

        /// <summary>One engine frame: Start for objects new to the scene, then Update for every object.</summary>
        public void Frame()
        {
            // Snapshot taken before any Start, so objects made during this frame wait for the
            // next; inactive objects are neither started nor updated.
            var objects = UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).Select(t => t.gameObject).ToList();
            // A destroyed Unity object tests false, so one destroyed earlier in this frame is
            // skipped.
            foreach (var gameObject in objects.Where(g => g))
                Start(gameObject);
            foreach (var gameObject in objects.Where(g => g))
                gameObject.SendMessage("Update");
        }

        public void Frames(float seconds)
        {
            // At a deltaTime of 0.02, Frames(6) runs about 300 frames; float rounding of the sum
            // can shift the count by one.
            for (float time = 0; time < seconds; time += Time.deltaTime)
                Frame();
        }

        /// <summary>An enemy of the prefab, spawned on the network and started, as the game spawns one.</summary>
        public EnemyAI SpawnEnemy(GameObject prefab, Vector3 position)
        {
            // Spawn raises the spawn event before Start is sent, so behaviours bound on spawn are
            // on the copy when it starts.
            var enemy = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
            enemy.GetComponent<NetworkObject>().Spawn(true);
            Start(enemy);
            return enemy.GetComponent<EnemyAI>();
        }

        public Landmine PlaceLandmine()
        {
            var landmine = new GameObject("Landmine").AddComponent<Landmine>();
            landmine.mineAudio = landmine.gameObject.AddComponent<AudioSource>();
            landmine.mineFarAudio = landmine.gameObject.AddComponent<AudioSource>();
            landmine.mineAnimator = landmine.gameObject.AddComponent<Animator>();
            Start(landmine.gameObject);
            return landmine;
        }

        /// <summary>
        /// Each prefix is found with GameObject.Find or made under the previous part; for the
        /// Inventory path, only Inventory is new, the rest being made by the HUD paths.
        /// </summary>
        private static GameObject Make(string path, Vector3 position = default)
        {
            var parts = path.Split('/');
            GameObject current = null;
            for (int i = 0; i < parts.Length; i++)
            {
                var next = GameObject.Find(string.Join("/", parts.Take(i + 1)));
                if (!next)
                {
                    next = new GameObject(parts[i]);
                    next.transform.SetParent(current?.transform, false);
                }
                current = next;
            }
            // Only the last object is moved, to the origin by default.
            current.transform.position = position;
            return current;
        }

        /// <summary>
        /// Adds T with sound and voice sources, and a Collision child carrying
        /// EnemyAICollisionDetect, to a new network prefab.
        /// </summary>
        public static T EnemyPrefab<T>(string name) where T : EnemyAI
        {
            var prefab = NetworkPrefab(name);
            var enemy = prefab.AddComponent<T>();
            enemy.creatureSFX = prefab.AddComponent<AudioSource>();
            enemy.creatureVoice = prefab.AddComponent<AudioSource>();
            var collision = new GameObject("Collision");
            collision.AddComponent<EnemyAICollisionDetect>();
            collision.transform.SetParent(prefab.transform, false);
            return enemy;
        }

        /// <summary>
        /// The NetworkObject is added but not spawned; SpawnEnemy spawns copies.
        /// </summary>
        private static GameObject NetworkPrefab(string name)
        {
            var prefab = GameObject.Prefab(name);
            prefab.AddComponent<NetworkObject>();
            return prefab;
        }
    }
}
