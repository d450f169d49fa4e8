// Starts both plug-ins in the example host and plays one short round, printing what happens; the
// mods' own log lines show the rest.
using System;
using KillThemAll.Extras;
using KillThemAll.Models;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            // A fresh folder, so no config from an earlier run is read back.
            var host = new GameHost(GameHost.FreshFolder());
            Console.WriteLine("== Host: loading plug-ins from " + host.Folder);
            // Plug-ins are loaded before any game object exists, as the loader does before the
            // game starts.
            host.LoadPlugins();
            Console.WriteLine("== Host: starting the game");
            host.StartGame();

            Console.WriteLine("== Round: a landmine starts");
            var landmine = host.PlaceLandmine();
            // Printed before and after the press, so the two lines show what pressing changed.
            Console.WriteLine($"landmine sounds on: {landmine.mineAudio.enabled}/{landmine.mineFarAudio.enabled}, animator speed {landmine.mineAnimator.speed}");
            Console.WriteLine("== Round: the landmine is pressed");
            landmine.PressMineServerRpc();
            Console.WriteLine($"landmine sounds on: {landmine.mineAudio.enabled}/{landmine.mineFarAudio.enabled}, animator speed {landmine.mineAnimator.speed}");

            Console.WriteLine("== Round: a Nutcracker spawns");
            var enemy = host.SpawnEnemy(host.NutcrackerPrefab, new Vector3(0, 0, 10));
            var killable = enemy.GetComponent<KillableEnemy>();
            Console.WriteLine($"{enemy.name}: health {killable.CurrentHealth}, reward {killable.Reward}");
            // The loop ends only once isEnemyDead is set; each pass hits the enemy with force 1
            // from the player, then runs one frame.
            while (!enemy.isEnemyDead)
            {
                Console.WriteLine("== Round: the player hits it");
                enemy.HitEnemy(1, host.Player, true);
                Console.WriteLine($"{enemy.name}: health {killable.CurrentHealth}");
                host.Frame();
            }

            var tomb = UnityEngine.Object.FindAnyObjectByType<TombScrap>();
            Console.WriteLine($"tomb: '{tomb.enemyName}' killed by '{tomb.playerName}', value {tomb.scrapValue}, id {tomb.id}");
            Console.WriteLine("== Round: the game saves the ship's items");
            // Only items whose Item sets saveItemVariable are asked for data; the line after reads
            // KillThemAll's tomb config entry.
            GameNetworkManager.Instance.SaveItemsInShip();
            Console.WriteLine("saved tombs: " + KillThemAll.KillThemAll.instance.TombSaveEntry.Value);
            // Six seconds of frames, counted by Time.deltaTime, end the round.
            host.Frames(6);
            Console.WriteLine("== Round over");
        }
    }
}
