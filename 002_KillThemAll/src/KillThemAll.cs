/*
 * Acts as the plugin's entry object: Awake records a static instance, loads asset bundles from the
 * plugin's folder into the KillableEnemyManager and UIManager singletons, applies the Harmony
 * patch classes and binds four network emitter behaviours. Initialise binds the config entries,
 * copies each value into KillableEnemyManager or BountyManager and subscribes to SettingChanged so
 * later edits reach them; enemy health entries come from EnemyAI subclasses plus LethalLib and
 * LethalBestiary enemies. The tomb methods share one config string of compact JSON objects joined
 * by '|', appending on save and cutting matching JSON text out on lookup, save deletion or
 * cleanup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using KillThemAll.Extras;
using KillThemAll.Managers;
using RuntimeNetcodeRPCValidator;
using UnityEngine;

namespace KillThemAll
{
    /// <summary>
    /// BepInEx loads the class as a plugin under modGUID, and the dependency attribute requires the
    /// RPC validator plugin to be present and loaded first.
    /// </summary>
    [BepInPlugin(modGUID, modName, modVersion)]
    [BepInDependency("NicholaScott.BepInEx.RuntimeNetcodeRPCValidator")]
    public class KillThemAll : BaseUnityPlugin
    {
        private const string modGUID = "KillThemAll.Main";
        private const string modName = "KillThemAll";
        private const string modVersion = "0.1.4";

        /// <summary>
        /// The Harmony id is the plugin GUID, so the patches applied in Awake are grouped under
        /// that id.
        /// </summary>
        private readonly Harmony harmony = new Harmony(modGUID);

        /// <summary>
        /// Keyed by the stripped enemy name, such as "Sample"; Initialise fills it and then walks
        /// it once to attach one SettingChanged handler per distinct name.
        /// </summary>
        private Dictionary<string, BepInEx.Configuration.ConfigEntry<int>> enemyConfigEntries = new Dictionary<string, BepInEx.Configuration.ConfigEntry<int>>();


        /// <summary>
        /// Public and static so the plugin and its tomb store can be reached without holding a
        /// reference; set by the first Awake that runs.
        /// </summary>
        public static KillThemAll instance;

        // Hitmarker Assets
        public static AssetBundle hitMarkAsset;
        public static AssetBundle hitMarkSfxAsset;

        // VFX Assets
        public static AssetBundle vfxBundle;

        // Player Reactions Assets
        public static AssetBundle playerReactionsSfxAsset;

        // UI Assets
        public static AssetBundle notificationAsset;

        // Tombstone Scrap Assets
        public static AssetBundle tombstoneAsset;

        // Collider Assets
        public static AssetBundle colliderTest;

        /// <summary>
        /// Kept for the plugin's lifetime; created and patched in Awake before the emitters are
        /// bound.
        /// </summary>
        private NetcodeValidator netcodeValidator;

        // Json saving
        public BepInEx.Configuration.ConfigEntry<string> TombSaveEntry;

        private void Awake()
        {
            // Only the first plugin object to wake claims the slot; a later one would still run
            // the rest of Awake but leave instance pointing at the first.
            if(instance == null)
                instance = this;

            Utils.SetupLog();
            Utils.DebugLog("Awaking");

            // Bundles load before any patching; a missing bundle makes LoadAssetBundles return
            // early, skipping every later bundle, but Awake still goes on to patch and bind.
            LoadAssetBundles();


            // Patches only the two hook classes named here rather than scanning the whole
            // assembly.
            harmony.PatchAll(typeof(Hooks.VanillaHook));
            harmony.PatchAll(typeof(Hooks.UnityHook));
            // Created with the plugin GUID and patched before the four emitter bindings that
            // follow, each of which attaches an emitter type to objects that carry a
            // PlayerControllerB.
            netcodeValidator = new NetcodeValidator(modGUID);
            netcodeValidator.PatchAll();

            // bind non scene objects to network
            netcodeValidator.BindToPreExistingObjectByBehaviour<Network.KillableEnemyEmitter, GameNetcodeStuff.PlayerControllerB>();
            netcodeValidator.BindToPreExistingObjectByBehaviour<Network.UIEmitter, GameNetcodeStuff.PlayerControllerB>();
            netcodeValidator.BindToPreExistingObjectByBehaviour<Network.TombScrapEmitter, GameNetcodeStuff.PlayerControllerB>();
            netcodeValidator.BindToPreExistingObjectByBehaviour<Network.OnSpawnEnemiesEmitter, GameNetcodeStuff.PlayerControllerB>();


            Utils.DebugLog("Awaken");
        }


        /// <summary>
        /// Searches only the assembly that declares T; for EnemyAI, enemies declared in other
        /// assemblies are not found here, which is why Initialise adds them from LethalLib and
        /// LethalBestiary.
        /// </summary>
        public static List<Type> FindAllDerivedTypes<T>()
        {
            return FindAllDerivedTypes<T>(Assembly.GetAssembly(typeof(T)));
        }

        /// <summary>
        /// Returns every type in the assembly assignable to T except T itself, which includes
        /// abstract subclasses and indirect descendants; an assembly with no such types gives an
        /// empty list.
        /// </summary>
        public static List<Type> FindAllDerivedTypes<T>(Assembly assembly)
        {
            var baseType = typeof(T);

            return assembly
                .GetTypes()
                .Where(t => t != baseType &&
                            baseType.IsAssignableFrom(t))
                .ToList();
        }

        /// <summary>
        /// Binds the base and bounty configs first, then one health entry per enemy name; until
        /// this runs no config entries exist and TombSaveEntry is null.
        /// </summary>
        public void Initialise()
        {
            AddKillThemAllBaseConfigs();
            AddBountyConfigs();

            Utils.DebugLog("Finding all base enemies...");

            // Get all base game enemies
            List<string> InGameEnemiesList = new List<string>();
            // TestEnemy and LassoMan are skipped by class name, so they get no health entry.
            List<Type> EnemiesTypesList = FindAllDerivedTypes<EnemyAI>();
            foreach (var subClass in EnemiesTypesList)
            {
                // kiwi broken V
                if (subClass.Name == "TestEnemy") continue;
                // non hostile
                if (subClass.Name == "LassoMan") continue;

                // Each Replace removes every occurrence anywhere in the name, not just a suffix.
                // Example: "SampleEnemyAI" loses "Enemy" to become "SampleAI", then loses "AI" to
                // give "Sample", which yields the key "Sample Health".
                var name = subClass.Name;
                name = name.Replace("Enemy", "");
                name = name.Replace("(Clone)", "");
                name = name.Replace(".prefab", "");
                name = name.Replace("AI", "");

                Utils.DebugLog("Found enemy: " + name);

                InGameEnemiesList.Add(name);
            }

            // Get all LethalLib spawnable enemies
            Utils.DebugLog("Finding all LethalLib enemies...");
            // LethalLib enemies use the asset's enemyName rather than a class name, but go through
            // the same stripping so the keys take the same form.
            foreach (var item in LethalLib.Modules.Enemies.spawnableEnemies)
            {
                var name = item.enemy.enemyName;
                name = name.Replace("Enemy", "");
                name = name.Replace("(Clone)", "");
                name = name.Replace(".prefab", "");
                name = name.Replace("AI", "");

                Utils.DebugLog("Found enemy from LethalLib: " + name);

                InGameEnemiesList.Add(name);
            }

            Utils.DebugLog("Finding all LethalBestiary enemies...");
            // After this loop the list may hold the same name more than once, since no step checks
            // for names already added.
            foreach (var item in LethalBestiary.Modules.Enemies.spawnableEnemies)
            {
                var name = item.enemy.enemyName;
                name = name.Replace("Enemy", "");
                name = name.Replace("(Clone)", "");
                name = name.Replace(".prefab", "");
                name = name.Replace("AI", "");

                Utils.DebugLog("Found enemy from LethalBestiary: " + name);

                InGameEnemiesList.Add(name);
            }


            // Enemies config entries
            Utils.DebugLog("Creating config entries based on enemies found...");
            // Every entry lands in the "Enemy Health" section with a default of 3; a value already
            // in the config file wins over the default when bound.
            foreach (var enemyName in InGameEnemiesList)
            {
                string configSection = "Enemy Health";
                string configKey = enemyName + " Health";
                int configDefaultValue = 3;

                var configEntry = Config.Bind(configSection, configKey, configDefaultValue, "Health points for " + enemyName + "s"); // Bind the configuration entry
                // Two sources that produce the same stripped name, such as a base-game type and a
                // LethalLib enemy, share the one entry that Bind returns for that key.
                enemyConfigEntries[enemyName] = configEntry;
                
                // Seeds the manager's health table at bind time; afterwards only the
                // SettingChanged handler below updates it, and it goes through SetEnemyHealth
                // rather than writing the dictionary directly.
                KillableEnemyManager.Instance.enemyHealthDictionary[enemyName] = configEntry.Value;

                Utils.DebugLog("Config entry created for: " + enemyName);
            }

            // Hook to configs change
            foreach (var entry in enemyConfigEntries)
            {
                // foreach gives each iteration its own entry variable, so each lambda keeps its
                // own enemy name rather than the last one in the dictionary.
                entry.Value.SettingChanged += (object sender, EventArgs value) =>
                {
                    // The new value is read from the sender, the entry whose setting changed; a
                    // sender of any other type only produces the log line below.
                    if (sender is BepInEx.Configuration.ConfigEntry<int> config)
                    {
                        KillableEnemyManager.Instance.SetEnemyHealth(entry.Key, config.Value);
                        Utils.DebugLog("Saved health value for: " + entry.Key +" to: "+ config.Value.ToString());
                    }
                    else
                    {
                        Utils.DebugLog("ERROR: Tried to save config entry but entry = NULL");
                    }
                };
            }

            Utils.DebugLog("Finished creating config entries based on enemies found!");

            // The tomb store lives in the config file as a single string entry that starts empty.
            // The save and remove methods below rely on this entry being bound, so Initialise must
            // run before any of them.
            TombSaveEntry = Config.Bind("!IGNORE THIS!", "Tomb Saving", "", "DO NOT DELETE");
        }

        /// <summary>
        /// Each flag is copied into KillableEnemyManager once, taken from the config file or from
        /// the defaults, all true, and then kept in sync by a handler that rereads the captured
        /// entry, so edits at runtime take effect without a restart.
        /// </summary>
        public void AddKillThemAllBaseConfigs()
        {
            // Logging
            BepInEx.Configuration.ConfigEntry<bool> debugLogEntry = Config.Bind(modName, "Debug Log", true, " if checked, log from this mod is output in the console");
            // VFX
            BepInEx.Configuration.ConfigEntry<bool> showHitmarkVfxEntry = Config.Bind(modName, "Hit Marker", true, "If enabled, show hitmarker effect when damaging an enemy");
            BepInEx.Configuration.ConfigEntry<bool> playHitmarkSfxEntry = Config.Bind(modName, "Hit Marker Sound Effect", true, "If enabled, play hitmarker sound effect when damaging an enemy");
            BepInEx.Configuration.ConfigEntry<bool> playerReactionAKSfxEntry = Config.Bind(modName, "Player Reaction", true, "If enabled, play random sound effect when you or others kill an enemy (Its random if it plays or not)");
            BepInEx.Configuration.ConfigEntry<bool> showEnemyDeathEffectEntry = Config.Bind(modName, "Enemy Death Effect", true, "If enabled, play enemy death effect");

            // KillableEnemyManager
            KillableEnemyManager.Instance.debugLog = debugLogEntry.Value;
            KillableEnemyManager.Instance.showHitmarkVfx = showHitmarkVfxEntry.Value;
            KillableEnemyManager.Instance.playHitmarkSfx = playHitmarkSfxEntry.Value;
            KillableEnemyManager.Instance.playerReactionAKSfx = playerReactionAKSfxEntry.Value;
            KillableEnemyManager.Instance.showEnemyDeathEffect = showEnemyDeathEffectEntry.Value;

            // Config hooks
            debugLogEntry.SettingChanged += (object e, EventArgs i) =>
            {
                KillableEnemyManager.Instance.debugLog = debugLogEntry.Value;
            };
            showHitmarkVfxEntry.SettingChanged += (object e, EventArgs i) =>
            {
                KillableEnemyManager.Instance.showHitmarkVfx = showHitmarkVfxEntry.Value;
            };
            playHitmarkSfxEntry.SettingChanged += (object e, EventArgs i) =>
            {
                KillableEnemyManager.Instance.playHitmarkSfx = playHitmarkSfxEntry.Value;
            };
            playerReactionAKSfxEntry.SettingChanged += (object e, EventArgs i) =>
            {
                KillableEnemyManager.Instance.playerReactionAKSfx = playerReactionAKSfxEntry.Value;
            };
            showEnemyDeathEffectEntry.SettingChanged += (object e, EventArgs i) =>
            {
                KillableEnemyManager.Instance.showEnemyDeathEffect = showEnemyDeathEffectEntry.Value;
            };
        }

        /// <summary>
        /// Values pass through unchanged; nothing here clamps them, so a chance above 100 or a
        /// negative hour count reaches BountyManager as written.
        /// </summary>
        public void AddBountyConfigs()
        {
            BepInEx.Configuration.ConfigEntry<int> chanceToSpawnPerRoundEntry = Config.Bind("Bounty Settings", "Rarity per round", 75, " Chance to spawn a bounty that round, the number is used like a percentage, the higher it is the higher the chances!");
            BepInEx.Configuration.ConfigEntry<int> chanceToSpawnPerHourEntry = Config.Bind("Bounty Settings", "Rarity per hour", 50, " Chances to spawn a bounty every hour if one has not spawned yet, , the number is used like a percentage, the higher it is the higher the chances!");
            BepInEx.Configuration.ConfigEntry<int> timeBetweenRetryingBountiesEntry = Config.Bind("Bounty Settings", "Retry per failed bounty", 2, " How many hours should it wait before retrying to spawn a bounty that failed the rarity check, In-game hours.");
            BepInEx.Configuration.ConfigEntry<int> timeBetweenSuccesfulBountiesEntry = Config.Bind("Bounty Settings", "Time between next bounty", 4, " How many hours should it wait before spawning another bounty if possible, In-game hours.");
            BepInEx.Configuration.ConfigEntry<int> bountiesPerRoundEntry = Config.Bind("Bounty Settings", "Bounties per round", 2, " How many bounties can spawn per round if they pass the rarity checks");
            BepInEx.Configuration.ConfigEntry<int> spawnAfterHourEntry = Config.Bind("Bounty Settings", "Spawn after specific hour", 11, " Start spawning bounties after a specific hour, 0 = it will try and spawn from that start of the round, this uses a 24 hour clock.");
            // As the description states it, health 3 with a base reward of 4 and a multiplier of 4
            // gives (3 * 4) * 4 = 48 credits; the sum itself is not done here.
            BepInEx.Configuration.ConfigEntry<int> rewardMultiplierEntry = Config.Bind("Bounty Settings", "Reward Multiplier", 4, " This value determines the end reward value for a bounty kill, (Enemy Health * Base Reward) * Reward Multiplier = Credit Reward");

            // Bound in the mod's main section rather than Bounty Settings and routed to
            // KillableEnemyManager; per its description, health 3 times 4 gives a kill reward of
            // 12.
            BepInEx.Configuration.ConfigEntry<int> baseKillRewardMultiplierEntry = Config.Bind(modName, "Base Reward Multiplier", 4, " This value determines the end reward value for a kill, Enemy Health * Base Reward Multiplier = Credit Reward");

            BountyManager.Instance.chanceToSpawnPerRound = chanceToSpawnPerRoundEntry.Value;
            BountyManager.Instance.chanceToSpawnPerHour = chanceToSpawnPerHourEntry.Value;
            BountyManager.Instance.timeBetweenRetryingBounties = timeBetweenRetryingBountiesEntry.Value;
            BountyManager.Instance.timeBetweenSuccesfulBounties = timeBetweenSuccesfulBountiesEntry.Value;
            BountyManager.Instance.bountiesPerRound = bountiesPerRoundEntry.Value;
            BountyManager.Instance.spawnAfterHour = spawnAfterHourEntry.Value;
            BountyManager.Instance.rewardMultiplier = rewardMultiplierEntry.Value;
            KillableEnemyManager.Instance.baseKillRewardMultiplier = baseKillRewardMultiplierEntry.Value;

            // Each handler rewrites one BountyManager field and logs it; the
            // baseKillRewardMultiplier handler further down updates KillableEnemyManager without
            // logging.
            chanceToSpawnPerRoundEntry.SettingChanged += (object e, EventArgs i) =>
            {
                BountyManager.Instance.chanceToSpawnPerRound = chanceToSpawnPerRoundEntry.Value;
                Utils.DebugLog("BM: chanceToSpawnPerRound to: " + chanceToSpawnPerRoundEntry.Value.ToString());
            };
            chanceToSpawnPerHourEntry.SettingChanged += (object e, EventArgs i) =>
            {
                BountyManager.Instance.chanceToSpawnPerHour = chanceToSpawnPerHourEntry.Value;
                Utils.DebugLog("BM: chanceToSpawnPerHourEntry to: " + chanceToSpawnPerHourEntry.Value.ToString());
            };
            timeBetweenRetryingBountiesEntry.SettingChanged += (object e, EventArgs i) =>
            {
                BountyManager.Instance.timeBetweenRetryingBounties = timeBetweenRetryingBountiesEntry.Value;
                Utils.DebugLog("BM: timeBetweenRetryingBountiesEntry to: " + timeBetweenRetryingBountiesEntry.Value.ToString());
            };
            timeBetweenSuccesfulBountiesEntry.SettingChanged += (object e, EventArgs i) =>
            {
                BountyManager.Instance.timeBetweenSuccesfulBounties = timeBetweenSuccesfulBountiesEntry.Value;
                Utils.DebugLog("BM: timeBetweenSuccesfulBountiesEntry to: " + timeBetweenSuccesfulBountiesEntry.Value.ToString());
            };
            bountiesPerRoundEntry.SettingChanged += (object e, EventArgs i) =>
            {
                BountyManager.Instance.bountiesPerRound = bountiesPerRoundEntry.Value;
                Utils.DebugLog("BM: bountiesPerRoundEntry to: " + bountiesPerRoundEntry.Value.ToString());
            };
            spawnAfterHourEntry.SettingChanged += (object e, EventArgs i) =>
            {
                BountyManager.Instance.spawnAfterHour = spawnAfterHourEntry.Value;
                Utils.DebugLog("BM: spawnAfterHourEntry to: " + spawnAfterHourEntry.Value.ToString());
            };
            rewardMultiplierEntry.SettingChanged += (object e, EventArgs i) =>
            {
                BountyManager.Instance.rewardMultiplier = rewardMultiplierEntry.Value;
                Utils.DebugLog("BM: rewardMultiplierEntry to: " + rewardMultiplierEntry.Value.ToString());
            };
            baseKillRewardMultiplierEntry.SettingChanged += (object e, EventArgs i) =>
            {
                KillableEnemyManager.Instance.baseKillRewardMultiplier = baseKillRewardMultiplierEntry.Value;
            };
        }

        /// <summary>
        /// Bundles are read from files beside the plugin DLL in a fixed order; each bundle that
        /// fails to load returns at once, leaving its fields and every later bundle's fields unset.
        /// </summary>
        private void LoadAssetBundles()
        {
            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            hitMarkAsset = AssetBundle.LoadFromFile(Path.Combine(directory, "hitmarkassetbundle"));
            if (hitMarkAsset == null)
            {
                Utils.DebugLog("ERROR: Failed to load hitMarkAsset asset bundles");
                return;
            }
            // A bundle that loads but lacks the named asset only logs an error; loading continues
            // with the next bundle.
            KillableEnemyManager.Instance.hitmarkHUD = hitMarkAsset.LoadAsset<GameObject>("HitmarkImg");
            if (KillableEnemyManager.Instance.hitmarkHUD)
            {
                Utils.DebugLog("Successfully found object in assetbundle ( hitmark HUD obj) " + KillableEnemyManager.Instance.hitmarkHUD.name);
            }
            else
            {
                Utils.DebugLog("ERROR: Not found object in assetbundle ( hitmark HUD obj)");
            }
            hitMarkSfxAsset = AssetBundle.LoadFromFile(Path.Combine(directory, "hitmarksfxassetbundle"));
            if (hitMarkSfxAsset == null)
            {
                Utils.DebugLog("ERROR: Failed to load hit mark sfx asset bundles");
                return;
            }
            // All AudioClips in the bundle are kept as a list, and the element at index 0 serves
            // as the success test.
            KillableEnemyManager.Instance.hitmarkSfx = hitMarkSfxAsset.LoadAllAssets<AudioClip>().ToList();
            if (KillableEnemyManager.Instance.hitmarkSfx[0])
            {
                Utils.DebugLog("Successfully found object in assetbundle ( sfx hitmark )");
            }
            else
            {
                Utils.DebugLog("ERROR: Not found object in assetbundle ( sfx hitmark )");
            }
            // Unlike most bundles this file name carries an .assets extension, and the assets
            // inside are looked up by full project path.
            vfxBundle = AssetBundle.LoadFromFile(Path.Combine(directory, "vfxbundle.assets"));

            if (vfxBundle == null)
            {
                Utils.DebugLog("ERROR: Failed to load enemyExplosionEffect asset bundles");
                return;
            }
            KillableEnemyManager.Instance.enemyDeathEffect = vfxBundle.LoadAsset<GameObject>("Assets/LethalCompany/Mods/VFX/Blood.prefab");
            KillableEnemyManager.Instance.tombDropEffect = vfxBundle.LoadAsset<GameObject>("Assets/LethalCompany/Mods/VFX/Smoke.prefab");
            KillableEnemyManager.Instance.enemyBountyEffect = vfxBundle.LoadAsset<GameObject>("Assets/LethalCompany/Mods/VFX/BountyAura.prefab");
            
            // One log line covers all three effects; it reports success only when blood, smoke and
            // bounty aura all loaded.
            if (KillableEnemyManager.Instance.enemyDeathEffect && KillableEnemyManager.Instance.tombDropEffect && KillableEnemyManager.Instance.enemyBountyEffect)
            {
                Utils.DebugLog("Successfully found objects in vfx bundle");
            }
            else
            {
                Utils.DebugLog("ERROR: Not found object in vfx bundle");
            }

            playerReactionsSfxAsset = AssetBundle.LoadFromFile(Path.Combine(directory, "reactionsfxassetbundle"));
            if (playerReactionsSfxAsset == null)
            {
                Utils.DebugLog("ERROR: Failed to load hit mark sfx asset bundles");
                return;
            }
            KillableEnemyManager.Instance.playerReactionSfx = playerReactionsSfxAsset.LoadAllAssets<AudioClip>().ToList();
            if (KillableEnemyManager.Instance.playerReactionSfx[0])
            {
                Utils.DebugLog("Successfully found object in assetbundle ( playerReactionsSfxAsset )");
            }
            else
            {
                Utils.DebugLog("ERROR: Not found object in assetbundle ( playerReactionsSfxAsset )");
            }
            notificationAsset = AssetBundle.LoadFromFile(Path.Combine(directory, "notificationassetbundle"));
            if (notificationAsset == null)
            {
                Utils.DebugLog("ERROR: Failed to load notificationAsset bundles");
                return;
            }
            
            // Every GameObject in the bundle goes into the list in the order LoadAllAssets returns
            // them; the checks below treat index 0 as the notification element and index 1 as the
            // top element.
            UIManager.Instance.notificationElementObj = notificationAsset.LoadAllAssets<GameObject>().ToList();
            if (UIManager.Instance.notificationElementObj[0])
            {
                Utils.DebugLog("Successfully found object in assetbundle ( notification element obj) " + UIManager.Instance.notificationElementObj[0].name);
            }
            else
            {
                Utils.DebugLog("ERROR: Not found object in assetbundle ( notification element obj)");
            }
            if (UIManager.Instance.notificationElementObj[1])
            {
                Utils.DebugLog("Successfully found object in assetbundle ( notification top element obj) " + UIManager.Instance.notificationElementObj[1].name);
            }
            else
            {
                Utils.DebugLog("ERROR: Not found object in assetbundle ( notification top element obj)");
            }
            tombstoneAsset = AssetBundle.LoadFromFile(Path.Combine(directory, "tombstoneassetbundle.assets"));
            if (tombstoneAsset == null)
            {
                Utils.DebugLog("ERROR: Failed to load tombstoneAsset bundles");
                return;
            }

            // The tomb is an Item asset whose spawnPrefab is the object that gets spawned, and the
            // component and registrations below act on that prefab.
            Item tombScrapAsset = tombstoneAsset.LoadAsset<Item>("Assets/LethalCompany/Mods/Scraps/Tombstones/Tombstones.asset");
            if (tombScrapAsset)
            {
                Utils.DebugLog("Successfully found object in assetbundle ( tombScrapAsset ) ");

                // The component is added only if the prefab lacks it, so loading the same asset
                // again does not stack a second TombScrap.
                if (!tombScrapAsset.spawnPrefab.GetComponent<TombScrap>())
                {
                    // Added disabled; itemProperties points back at the asset, and
                    // saveItemVariable is set on that shared Item asset, so the flag holds for
                    // every tomb spawned from this prefab.
                    tombScrapAsset.spawnPrefab.AddComponent<TombScrap>().enabled = false;
                    tombScrapAsset.spawnPrefab.GetComponent<TombScrap>().itemProperties = tombScrapAsset;
                    tombScrapAsset.spawnPrefab.GetComponent<TombScrap>().itemProperties.saveItemVariable = true;
                    Utils.DebugLog(" TombScrap added to prefab ");
                }
                else
                {
                    Utils.DebugLog(" TombScrap already on prefab ");
                    Utils.DebugLog("TombScrap is enabled: " + tombScrapAsset.spawnPrefab.GetComponent<TombScrap>().enabled.ToString());
                }
            }
            else
            {
                Utils.DebugLog("ERROR: Not found object in assetbundle ( tombScrapAsset )");
            }
            // The prefab is registered for networking and the item as scrap with rarity 0 on every
            // level type.
            LethalLib.Modules.NetworkPrefabs.RegisterNetworkPrefab(tombScrapAsset.spawnPrefab);
            LethalLib.Modules.Items.RegisterScrap(tombScrapAsset, 0, LethalLib.Modules.Levels.LevelTypes.All);
            LethalLib.Modules.Utilities.FixMixerGroups(tombScrapAsset.spawnPrefab);

            // KillableEnemyManager keeps the Item asset, not the prefab.
            KillableEnemyManager.Instance.enemyTomb = tombScrapAsset;

            // Last bundle in the chain, so it is skipped whenever any earlier bundle failed.
            colliderTest = AssetBundle.LoadFromFile(Path.Combine(directory, "colidertest"));
            if (colliderTest == null)
            {
                Utils.DebugLog("ERROR: Failed to load colidertest asset bundles");
                return;
            }

            KillableEnemyManager.Instance.colliderTest = colliderTest.LoadAsset<GameObject>("Cube");
            if (KillableEnemyManager.Instance.colliderTest)
            {
                Utils.DebugLog("Successfully found object in assetbundle( colliderTest cube )"+ KillableEnemyManager.Instance.colliderTest.ToString());
            }
            else
            {
                Utils.DebugLog("ERROR: Not found object in assetbundle ( colliderTest cube )");
            }
        }

        /// <summary>
        /// Appends one tomb to the store unless its id is already present, checked across every
        /// save file's entries since isIdInJson does not look at fileSave.
        /// </summary>
        public void SaveTombScrapOnShip(string fileSave, int id, int meshIndex, int matIndex, string enemyName, string playerThatKilled)
        {
            if (isIdInJson(id))
            {
                Utils.DebugLog("Tomb with id: " + id + " already exists, skipping save!");
                return;
            }

            Tomb tomb = new Tomb(fileSave, id, meshIndex, matIndex,  enemyName, playerThatKilled);
            // Formatting.None gives the compact text that isIdInJson searches and that the removal
            // code re-creates with a plain SerializeObject to cut the entry back out.
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(tomb, Newtonsoft.Json.Formatting.None);

            // With an empty store the JSON becomes the whole value; otherwise it follows a '|'.
            // Example: "" becomes "{a}", then "{a}" becomes "{a}|{b}".
            string TombSaveEntryValue = TombSaveEntry.Value + (TombSaveEntry.Value == "" ? json : "|" + json);
            Utils.DebugLog("Saving tomb: " + id + ", json: " + json);
            // Assigning Value goes through the BepInEx entry, which by default also writes the
            // config file.
            TombSaveEntry.Value = TombSaveEntryValue;
        }

        /// <summary>
        /// Looks up a tomb by id within one save file and, when found, removes it from the store,
        /// so a second call with the same id and save returns null.
        /// </summary>
        public Tomb GetTombById(int id, string fileSave)
        {
            // A store written by an earlier version may start with '|', as in "|{b}". It is stripped
            // here so the stored string keeps its no-leading-separator form.
            if (TombSaveEntry.Value.StartsWith('|')) TombSaveEntry.Value = TombSaveEntry.Value.Substring(1);

            // Split always returns at least one element; an empty store gives a single "", which
            // the empty check skips.
            string[] tombList = TombSaveEntry.Value.Split('|');
            List<Tomb> tombs = new List<Tomb>();
            if (tombList.Length != 0)
            {
                foreach (string tomb in tombList)
                {
                    if (tomb == "") continue;
                    Tomb tombData = Newtonsoft.Json.JsonConvert.DeserializeObject<Tomb>(tomb);
                    if (tomb.Length == 0) continue;
                    // One unreadable entry ends the whole lookup with null, even if a later entry
                    // matches.
                    if (tombData == null)
                    {
                        return null;
                    }
                    tombs.Add(tombData);
                }
                if (tombs.Count > 0)
                {
                    // Entries from other save files are dropped only from this local list; the
                    // stored string keeps them.
                    tombs.RemoveAll(t => !(t.fileSave == fileSave));
                    // Only the first match is taken; SaveTombScrapOnShip's isIdInJson check keeps
                    // stored ids unique.
                    Tomb savedTomb = tombs.FirstOrDefault(t => t.id == id);
                    if (savedTomb != null)
                    { 
                        // Removal relies on re-serialising the deserialised tomb giving exactly
                        // the stored text; if it differs, Replace finds nothing and the entry
                        // stays while the tomb is still returned.
                        string json = Newtonsoft.Json.JsonConvert.SerializeObject(savedTomb);
                        // Taking out an entry leaves its separators behind. Removing {b} from
                        // "{a}|{b}|{c}" gives "{a}||{c}", and the next line collapses that to
                        // "{a}|{c}"; a separator left at either end, as in "|{c}", is trimmed.
                        TombSaveEntry.Value = TombSaveEntry.Value.Replace(json, "");
                        TombSaveEntry.Value = TombSaveEntry.Value.Replace("||", "|").Trim('|');
                    }
                    // Also null when no tomb in this save has the id.
                    return savedTomb; 
                }
                else
                {
                    Utils.DebugLog("Zero saved tombs found, returning null!");
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Removes every stored tomb whose fileSave equals the given save and leaves other saves'
        /// tombs. Example: "{A1}|{B2}|{A3}", with A1 and A3 from this save, ends as "{B2}".
        /// </summary>
        public void OnDeleteGameSave(string fileSave)
        {
            if (TombSaveEntry.Value.StartsWith('|')) TombSaveEntry.Value = TombSaveEntry.Value.Substring(1);

            string[] tombList = TombSaveEntry.Value.Split('|');
            if (tombList.Length == 0) return;

            List<Tomb> tombs = new List<Tomb>();
            foreach (string tomb in tombList)
            {
                if(tomb.Length == 0) continue;
                Tomb tombData = Newtonsoft.Json.JsonConvert.DeserializeObject<Tomb>(tomb);
                // An entry that deserialises to null stops the method before anything is removed.
                if (tombData == null)
                {
                    Utils.DebugLog("Can not deserialize object to save tomb object!");
                    return;
                }
                tombs.Add(tombData);
                
            }
            if(tombs.Count > 0)
            {
                tombs.RemoveAll(t => !(t.fileSave == fileSave));
                // Each removal collapses separators right away, so the string stays in "{x}|{y}"
                // form between iterations.
                foreach (Tomb tomb in tombs)
                {
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(tomb);
                    TombSaveEntry.Value = TombSaveEntry.Value.Replace(json, "");
                    TombSaveEntry.Value = TombSaveEntry.Value.Replace("||", "|").Trim('|');
                    Utils.DebugLog("Removed Tomb from: "+fileSave+", Tomb id: " +tomb.id);
                }
            }
            else
            {
                Utils.DebugLog("No tombs saved to delete on: " + fileSave);
            }
        }
        /// <summary>
        /// Drops this save's stored tombs that have no active TombScrap with the same id in the
        /// scene at call time, so calling it before the save's tombs exist in the scene removes all
        /// of them.
        /// </summary>
        public void RemoveSavedTombThatDontExist(string fileSave)
        {
            if (TombSaveEntry.Value.StartsWith('|')) TombSaveEntry.Value = TombSaveEntry.Value.Substring(1);

            string[] tombList = TombSaveEntry.Value.Split('|');
            if (tombList.Length == 0) return;
            // Inactive objects are excluded, so a tomb whose object is disabled counts as missing.
            List<TombScrap> gameObjects = FindObjectsByType<TombScrap>(FindObjectsInactive.Exclude, FindObjectsSortMode.None).ToList();
            List<Tomb> missingTombs = new List<Tomb>();
            foreach (string tomb in tombList)
            {
                if (tomb == "") continue;
                bool found = false;
                // Null from deserialising ends the method before any removal, as in
                // OnDeleteGameSave.
                Tomb tombData = Newtonsoft.Json.JsonConvert.DeserializeObject<Tomb>(tomb);
                if (tombData == null)
                {
                    return;
                }
                // Matching is by id only; the fileSave filter is applied after this loop.
                foreach (TombScrap gameObject in gameObjects)
                {
                    
                    if (tombData.id == gameObject.id)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    missingTombs.Add(tombData);
            }
            if (missingTombs.Count > 0)
            {
                // Tombs of other saves leave the missing list here, so their entries stay even
                // though none of their objects are in the scene.
                missingTombs.RemoveAll(t => !(t.fileSave == fileSave));
                foreach (Tomb tomb in missingTombs)
                {
                    string json = Newtonsoft.Json.JsonConvert.SerializeObject(tomb);
                    TombSaveEntry.Value = TombSaveEntry.Value.Replace(json, "");
                    TombSaveEntry.Value = TombSaveEntry.Value.Replace("||", "|").Trim('|');
                    Utils.DebugLog("Removed (NULL)Tomb from: " + fileSave + ", Tomb id: " + tomb.id);
                }
            }

        }
        /// <summary>
        /// Searches the raw string across every save file. For id 5 it looks for "id":5 followed by
        /// a comma, so an entry with id 15 or 50 does not match.
        /// </summary>
        public bool isIdInJson(int id)
        {
            // Matches the id as a saved tomb's JSON writes it, not any run of its digits in the text.
            return TombSaveEntry.Value.Contains("\"id\":" + id + ",");

        }
    }
}
