using System.IO;
using Example;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Starts the example host once per run: Harmony patches and the managers' singletons live for the
    /// whole process, and the game is started once.
    /// </summary>
    public class HostFixture
    {
        public GameHost Host { get; }

        public HostFixture()
        {
            Host = new GameHost(GameHost.FreshFolder());
            // Input of our own: values saved by an earlier run, and enemies that other mods register, one named like a base-game enemy.
            File.WriteAllLines(Path.Combine(Host.Folder, "BepInEx", "config", "KillThemAll.Main.cfg"), new[]
            {
                "[KillThemAll]", "Base Reward Multiplier = 3", "Hit Marker = false",
                "[Bounty Settings]", "Rarity per round = 60",
                "[Enemy Health]", "Butler Health = 5",
            });
            LethalLib.Modules.Enemies.spawnableEnemies.Add(new LethalLib.Modules.Enemies.SpawnableEnemy { enemy = new EnemyType { enemyName = "Lurker" } });
            LethalBestiary.Modules.Enemies.spawnableEnemies.Add(new LethalBestiary.Modules.Enemies.SpawnableEnemy { enemy = new EnemyType { enemyName = "ShriekerEnemy" } });
            LethalBestiary.Modules.Enemies.spawnableEnemies.Add(new LethalBestiary.Modules.Enemies.SpawnableEnemy { enemy = new EnemyType { enemyName = "NutcrackerEnemy" } });
            Host.LoadPlugins();
            Host.StartGame();
        }

        /// <summary>Sets a Kill Them All setting through the plug-in's own config, as a player would.</summary>
        public static void Set<T>(string section, string key, T value) =>
            global::KillThemAll.KillThemAll.instance.Config.Bind(section, key, value, "").Value = value;
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<HostFixture> { }
}
