/*
 * Tracks enemies that can be damaged and killed, and runs what happens around a hit or a kill: the
 * hitmarker HUD and sounds, item drops, the tombstone scrap and sinking the body.
 * AssignKillableClassToEnemy gives an EnemyAI a KillableEnemy component whose health comes from a
 * fuzzy name match against enemyHealthDictionary, and records the enemy in both id lookups. A
 * death runs in stages. OnEnemyDeathPrepareServerRPC drops loot, stores the kill and fires
 * DoKillServerRpc through the emitter on the first player object. OnEnemyDeath then plays effects,
 * and on the host ServerPrepareTombScrapSpawn spawns the tomb and sends its id so OnTombScrapSpawn
 * can fill it in. All state lives in one lazily created instance shared through Instance.
 */
using BepInEx;
using BepInEx.Logging;
using KillThemAll.Extras;
using KillThemAll.Models;
using KillThemAll.Network;
using System.Collections.Generic;
using UnityEngine;

namespace KillThemAll.Managers
{
    class KillableEnemyManager
    {
        //
        // PLUGINS METADATA
        //
        private const string modGUID = "KillThemAll.KEManager";
        //

        //
        // SINGLETON
        //
        private static KillableEnemyManager _instance;

        /// <summary>
        /// Created on first read and reused after that, so every caller sees the same dictionaries,
        /// assets and flags.
        /// </summary>
        public static KillableEnemyManager Instance
        {
            get { return _instance ?? (_instance = new KillableEnemyManager()); }
        }
        //

        //
        // CLASS VARIABLES
        //
        public Dictionary<ulong, EnemyAI> NetworkObjectIDToEnemyAI { get; } = new Dictionary<ulong, EnemyAI>();
        /// <summary>
        /// Both maps are written together in InitializeKillableData under the same NetworkObjectId,
        /// so each is the reverse of the other; registering the same enemy or id again replaces its
        /// entry instead of adding a second one.
        /// </summary>
        public Dictionary<EnemyAI, ulong> EnemyAIToNetworkObjectID { get; } = new Dictionary<EnemyAI, ulong>();

        //intern class properties
        public GameNetcodeStuff.PlayerControllerB localPlayer;
        public Animator playerHitmarkAnimator;
        /// <summary>
        /// Filled from the given player's movementAudio on the first hitmarker sound and kept after
        /// that, so later calls play through this source whatever player they pass.
        /// </summary>
        private AudioSource playerAudioSource;

        //
        // CLASS CONSTANTS
        //
        public Dictionary<string, int> enemyHealthDictionary = new Dictionary<string, int>();
        public bool debugLog = true;
        //VFX_SFX Constants
        public bool showHitmarkVfx = true;
        public bool playHitmarkSfx = true;
        public bool showEnemyDeathEffect = true;
        public bool playerReactionAKSfx = true;
        /// <summary>
        /// Turns starting health into a kill reward: with the default of 10, 100 health gives 1000.
        /// </summary>
        public int baseKillRewardMultiplier = 10;
        //ASSETS
        public GameObject hitmarkHUD;
        /// <summary>
        /// Only the first clip in this list, and in playerReactionSfx, is ever played.
        /// </summary>
        public List<AudioClip> hitmarkSfx;
        public GameObject enemyDeathEffect;
        public GameObject tombDropEffect;
        public GameObject enemyBountyEffect;
        public List<AudioClip> playerReactionSfx;
        public Item enemyTomb;

        //
        // SETUP FUNCTIONS
        //
        public void SetEnemyHealth(string enemyName, int newHealth)
        {
            // Only names already in the dictionary are changed; an unknown name is ignored rather
            // than added, so it can never be matched later.
            if (enemyHealthDictionary.ContainsKey(enemyName))
                enemyHealthDictionary[enemyName] = newHealth;
        }

        //
        // HITMARKER HUD
        //
        public GameObject colliderTest;
        private GameObject hitMarkerHud;
        public void SetupHitmarkerHUD(GameNetcodeStuff.PlayerControllerB __instance)
        {
            if (!__instance)
                return;

            // Returns once a HUD exists, so the hitmarker is built only once however often this
            // runs.
            if (hitMarkerHud)
                return;

            // The player is stored as localPlayer before the canvas lookup, so it stays set even
            // if a later step fails.
            localPlayer = __instance;
            var parentCanvas = GameObject.Find("Systems/UI/Canvas/PlayerCursor/Cursor").transform;
            if (!parentCanvas)
            {
                Utils.DebugLog("ERROR: SetupHitmarkerHUD() => parentCanvas = NULL");
                return;
            }

            // Placed under the parent of the cursor object, with worldPositionStays false so it
            // keeps the prefab's local layout there.
            hitMarkerHud = Object.Instantiate(hitmarkHUD, parentCanvas.parent, false);
            if (!hitMarkerHud)
            {
                Utils.DebugLog("ERROR: SetupHitmarkerHUD() => hitMarkerHudObject = NULL");
                return;
            }

            hitMarkerHud.SetActive(true);
            hitMarkerHud.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            playerHitmarkAnimator = hitMarkerHud.GetComponent<Animator>();
            if (!playerHitmarkAnimator)
            {
                Utils.DebugLog("ERROR: SetupHitmarkerHUD() => playerHitmarkAnimator = NULL");
                return;
            }

            // The hit animation plays at 1.9 times normal speed.
            playerHitmarkAnimator.speed = 1.9f;
            Utils.DebugLog("HUD Instantiated for local player: " + localPlayer.playerUsername);
        }

        //
        // ASSIGN KILLABLE TO ENEMY
        //
        public KillableEnemy AssignKillableClassToEnemy(EnemyAI __instance)
        {
            // An enemy that already has a KillableEnemy keeps it and its current health, and
            // nothing is registered again.
            if (__instance.gameObject.GetComponent<KillableEnemy>())
                return __instance.gameObject.GetComponent<KillableEnemy>();

            //set default 10k hp if we found no match
            int startingHealth = 10000;
            string outputName = __instance.name;
            {
                //modify name to find a match in enemyHealthDictionary
                outputName = outputName.Replace("Enemy", "");
                // Strips the text around the type name before comparing, so
                // "NutcrackerEnemy(Clone)" becomes "Nutcracker(Clone)" and then "Nutcracker".
                outputName = outputName.Replace("(Clone)", "");
                outputName = outputName.Replace(".prefab", "");
            }

            //for each item in dictionary of enemy names and health
            //check for similarity and take the health of the closest match
            double highestSimilarity = 0.0;
            string EnemyKey = "null";
            if (enemyHealthDictionary.Count == 0)
                Utils.DebugLog("enemyHealthDictionary is empty");

            foreach (var item in enemyHealthDictionary)
            {
                var similarity = Extras.Utils.SimilarityRatio(outputName, item.Key);
                // Only a strictly higher score replaces the best so far. On a tie the entry
                // reached first wins, and a score of zero never matches.
                if (similarity > highestSimilarity)
                {
                    highestSimilarity = similarity;

                    // An entry with zero or negative health still becomes the best key but keeps
                    // the health already picked, which is the 10000 default if no earlier match
                    // had a positive value.
                    if (item.Value > 0)
                        startingHealth = item.Value;

                    EnemyKey = item.Key;
                    Utils.DebugLog("Comparing name: " + outputName + ", against: " + item.Key + " | Similarity = " + similarity);
                }
            }

            // The key keeps its starting text when nothing scored above zero, an empty dictionary
            // included. The caller then gets null, and no component is added.
            if (EnemyKey == "null")
            {
                Utils.DebugLog("Not found similar name for: " + outputName + "!!!");
                return null;
            }

            //initialize with data
            var killableEnemy = InitializeKillableData(__instance);

            //assign killable properties
            killableEnemy.StartingHealth = startingHealth;
            // Health starts full. The reward is health times baseKillRewardMultiplier, so 500
            // health gives 5000 with the default 10; SpawnEnemy overwrites this for bounties.
            killableEnemy.CurrentHealth = startingHealth;
            killableEnemy.Reward = startingHealth * baseKillRewardMultiplier;
            killableEnemy.EnemyAI = __instance;
            killableEnemy.NetworkObjectId = __instance.NetworkObjectId;

            //collider
            //Sometimes EnemyAICollisionDetect is on enemyGameObject.gameObject.transform.root
            //Sometimes is on one of the children of the root
            killableEnemy.CollisionAIObject = __instance.gameObject.transform.root.GetComponentInChildren<EnemyAICollisionDetect>().gameObject;

            Utils.DebugLog("Registering enemy: " + __instance.gameObject.name + ", new HP: " + startingHealth);
            return killableEnemy;
        }

        private KillableEnemy InitializeKillableData(EnemyAI enemyAI)
        {
            // Indexer assignment overwrites any earlier entry for this enemy or id instead of
            // throwing on a duplicate key.
            EnemyAIToNetworkObjectID[enemyAI] = enemyAI.NetworkObjectId;
            NetworkObjectIDToEnemyAI[enemyAI.NetworkObjectId] = enemyAI;

            // Attach a component to the enemy to store modded data
            var newEnemy = enemyAI.gameObject.AddComponent<KillableEnemy>();

            return newEnemy;
        }

        //
        // 1 - WHEN AN ENEMY DIES
        //
        public void OnEnemyDeathPrepareServerRPC(ulong enemyHit_Id, ulong playerThatKilled_Id)
        {
            // The steps run in a fixed order: drop items, record the kill with the killer's name,
            // bounty flag and reward, queue the kill notice, then send DoKillServerRpc. The enemy
            // must carry a KillableEnemy, because its isBounty and Reward are read without a
            // check.
            var enemyHit = enemyHit_Id.GetEnemyAIClassFromNetID();
            var killableEnemy = enemyHit.GetComponent<KillableEnemy>();

            //Spawn enemy loot
            OnServerEnemyDropItem(enemyHit);

            //save killed enemy
            BountyManager.Instance.SaveKilledEnemy(enemyHit.GetEnemyName(), playerThatKilled_Id.GetPlayerClassFromNetID().playerUsername, killableEnemy.isBounty, killableEnemy.Reward);

            //announce player killed miniboss
            UIManager.Instance.PrepareOnKillServerRPC_Notification(enemyHit.NetworkObjectId, playerThatKilled_Id);

            // all clients are in sync -> Call KillableEnemy function for VFX/SFX Call ON ALL CLIENTS!
            StartOfRound.Instance.allPlayerScripts[0].gameObject.GetComponent<KillableEnemyEmitter>().DoKillServerRpc(enemyHit.NetworkObjectId, playerThatKilled_Id);
        }

        private void OnServerEnemyDropItem(EnemyAI enemyAI)
        {
            // Items drop 5 units above the enemy and 0.2 off on x and z, so for an enemy at the
            // origin the gun lands at (0.2, 5, 0.2).
            var dropPos = enemyAI.transform.position + new Vector3(0.2f, 5, 0.2f);

            //Specials
            //Nutcracker
            if (enemyAI.gameObject.GetComponent<NutcrackerEnemyAI>())
            {
                //Spawn Nutcracker Gun
                var gunObject = Object.Instantiate(enemyAI.gameObject.GetComponent<NutcrackerEnemyAI>().gunPrefab, dropPos, Quaternion.identity, RoundManager.Instance.spawnedScrapContainer);
                // Each drop is parented to the round's scrap container and spawned as a
                // NetworkObject, so clients get the item too.
                gunObject.GetComponent<Unity.Netcode.NetworkObject>().Spawn();
                // Each shell is shifted from the previous drop so the items don't overlap; for an
                // enemy at the origin the shells land at (0.7, 5, 0.4) and (0.7, 5, 0.6).
                dropPos.x = dropPos.x + 0.5f;
                dropPos.z = dropPos.z + 0.2f;

                //Spawn Nutcracker Ammo
                var ammoObject1 = Object.Instantiate(enemyAI.gameObject.GetComponent<NutcrackerEnemyAI>().shotgunShellPrefab, dropPos, Quaternion.identity, RoundManager.Instance.spawnedScrapContainer);
                ammoObject1.GetComponent<Unity.Netcode.NetworkObject>().Spawn();
                dropPos.z = dropPos.z + 0.2f;

                var ammoObject2 = Object.Instantiate(enemyAI.gameObject.GetComponent<NutcrackerEnemyAI>().shotgunShellPrefab, dropPos, Quaternion.identity, RoundManager.Instance.spawnedScrapContainer);
                ammoObject2.GetComponent<Unity.Netcode.NetworkObject>().Spawn();

                Utils.DebugLog("Nutcracker Died: Spawned Shotgun and Ammo!");
            }
            // Checked apart from the Nutcracker case, so its offset adds to any shift already
            // made; on its own the knife lands at (0.7, 5, 0.7) for an enemy at the origin.
            if (enemyAI.gameObject.GetComponent<ButlerEnemyAI>())
            {
                dropPos.x = dropPos.x + 0.5f;
                dropPos.z = dropPos.z + 0.5f;

                //Spawn Butler Knife
                var knifeObject = Object.Instantiate(enemyAI.gameObject.GetComponent<ButlerEnemyAI>().knifePrefab, dropPos, Quaternion.identity, RoundManager.Instance.spawnedScrapContainer);
                knifeObject.GetComponent<Unity.Netcode.NetworkObject>().Spawn();

                Utils.DebugLog("Butler Died: Spawned Knife!");
            }
        }

        //
        // ON GUN/PLAYER HIT
        // 1) call prepare serverRPC
        public void OnEnemyHitPrepareServerRPC(ulong enemyHit_Id, ulong playerThatHit_Id, int damageHit)
        {
            var enemyAI = enemyHit_Id.GetEnemyAIClassFromNetID();

            // Unknown ids end the call quietly, and enemies without a KillableEnemy take no damage
            // here, so only registered enemies lose health through DoDamage.
            if (!enemyAI)
                return;

            //deal damage to enemies, only for enemies with KillableEnemy Class attached
            var killableEnemy = enemyAI.gameObject.GetComponent<KillableEnemy>();
            if (killableEnemy != null)
            {
                enemyAI.gameObject.GetComponent<KillableEnemy>().DoDamage(damageHit, playerThatHit_Id);
            }
        }

        //2) do stuff, enemy recieved hit
        public void OnEnemyHit(ulong enemyHit_Id, ulong playerThatHit_Id, int damageHit)
        {
            // Checks both ids and logs the hit; no game state changes here.
            var enemyAI = enemyHit_Id.GetEnemyAIClassFromNetID();
            var playerThatHit = playerThatHit_Id.GetPlayerClassFromNetID();

            if (!enemyAI)
            {
                Utils.DebugLog("ERROR: OnEnemyHit() => enemyAI = NULL");
                return;
            }

            if (!playerThatHit)
            {
                Utils.DebugLog("ERROR: OnEnemyHit() => playerThatHit = NULL");
                return;
            }

            Utils.DebugLog("OnEnemyHit: " + enemyAI.name + " hit for " + damageHit + " damage! by: " + playerThatHit.playerUsername);
        }

        //
        // ON ENEMY DEATH
        //
        public void OnEnemyDeath(ulong enemyKilled_Id, ulong playerThatKilled_Id)
        {
            // Both lookups must succeed. The enemy is then killed with destroy set to false, so
            // its object stays alive for the effects, the tombstone placement and the move below.
            var enemyAI = enemyKilled_Id.GetEnemyAIClassFromNetID();
            var playerThatKilled = playerThatKilled_Id.GetPlayerClassFromNetID();

            if (!enemyAI)
            {
                Utils.DebugLog("ERROR: OnEnemyDeath() => enemyAI = NULL");
                return;
            }

            if (!playerThatKilled)
            {
                Utils.DebugLog("ERROR: OnEnemyDeath() => playerThatKilled = NULL");
                return;
            }

            //kill enemy
            enemyAI.KillEnemy(destroy: false);

            //stop any sound enemy is making from playing after respawning it's body
            if (enemyAI.creatureSFX)
                enemyAI.creatureSFX.Stop();
            if (enemyAI.creatureVoice)
                enemyAI.creatureVoice.Stop();

            //Play death effect
            if (showEnemyDeathEffect)
            {
                // The effect appears 2 units above the enemy at three quarters of the prefab's
                // scale, and the copy gets a VfxDespawn component.
                var position = new Vector3(enemyAI.transform.position.x, enemyAI.transform.position.y + 2f, enemyAI.transform.position.z);
                var onDeathEffectObj = Object.Instantiate(enemyDeathEffect, position, enemyDeathEffect.transform.rotation);
                onDeathEffectObj.transform.localScale = onDeathEffectObj.transform.localScale * 0.75f;
                onDeathEffectObj.AddComponent<VfxDespawn>();
            }

            Utils.DebugLog("OnEnemyDeath: " + enemyAI.name + " Killed by " + playerThatKilled.playerUsername);

            //Play Reaction sound on player who killed
            PlayReactionAfterKillLocal(playerThatKilled);

            //try to spawn tombstone prefab as scrap if host // get client to spawn it using network objects
            if (Utils.isHost)
            {
                var killableEnemy = enemyAI.GetComponent<KillableEnemy>();

                // Position and facing are read before the enemy is sunk below, so the tomb stands
                // 2 units above where the enemy died.
                var position = new Vector3(enemyAI.transform.position.x, enemyAI.transform.position.y + 2f, enemyAI.transform.position.z);
                var heading = playerThatKilled.transform.position - enemyAI.transform.position;
                // Zeroing y keeps the tomb upright and turns it only around the vertical axis to
                // face the killer.
                heading.y = 0;
                var rotation = Quaternion.LookRotation(heading);

                // The enemy's Reward becomes the tomb's scrap value, so a bounty's multiplied
                // reward carries over.
                ServerPrepareTombScrapSpawn(enemyKilled_Id, playerThatKilled_Id, killableEnemy.Reward, position, rotation);

                //REMOVE FROM MAP ON SERVER SIDE
                killableEnemy.DespawnEnemy();
            }

            //force move into the ground, don't know how to keep it from respawning near player (earning multiple unwanted kills for a bounty)
            enemyAI.transform.position = new Vector3(enemyAI.transform.position.x, -10000, enemyAI.transform.position.z);
            Utils.DebugLog("Moved enemy more than 6feet under");
        }

        //
        // VFX/SFX/SCRAP RPCS
        //
        public void ServerPrepareTombScrapSpawn(ulong enemyKilled_Id, ulong playerThatKilled_Id, int scrapValue, Vector3 pos, Quaternion rot)
        {
            // LethalLib's FixMixerGroups is applied to the prefab before copying, so the copy's
            // audio uses the game's mixer groups.
            LethalLib.Modules.Utilities.FixMixerGroups(enemyTomb.spawnPrefab);
            var obj = Object.Instantiate(enemyTomb.spawnPrefab, pos, rot);

            //generate random mesh instance and material instance
            int meshIndex = Random.Range(0, 3);
            // Integer Random.Range excludes its upper bound, so both indexes are 0, 1 or 2.
            int matIndex = Random.Range(0, 3);

            //spawns if host
            obj.GetComponent<Unity.Netcode.NetworkObject>().Spawn();
            Utils.DebugLog("KEM: ServerPrepareTombScrapSpawn() Sending Server RPC");
            // The object is spawned first because its NetworkObjectId is assigned on spawn, and
            // that id is what this RPC passes along.
            StartOfRound.Instance.allPlayerScripts[0].gameObject.GetComponent<TombScrapEmitter>().SpawnTombServerRpc(enemyKilled_Id, playerThatKilled_Id, obj.GetComponent<Unity.Netcode.NetworkObject>().NetworkObjectId, scrapValue, meshIndex, matIndex);
        }

        /// <summary>
        /// Copies the scrap value, enemy and killer names and the mesh and material indexes onto
        /// the TombScrap, then calls OnSpawnInit with saveLoaded set to false.
        /// </summary>
        public void OnTombScrapSpawn(ulong enemyKilled_Id, ulong playerThatKilled_Id, ulong tombScrap_Id, int scrapValue, int mesh, int mat)
        {
            var playerThatKilled = playerThatKilled_Id.GetPlayerClassFromNetID();
            var tombObj = tombScrap_Id.GetScrapObject();

            if (!tombObj)
            {
                Utils.DebugLog("tombObj not found in spawned objects list");
                return;
            }
            
            // A missing TombScrap is only logged, and the spawn message below is still written.
            if (!tombObj.GetComponent<TombScrap>())
            {
                Utils.DebugLog("TombScrap not found on: " + tombObj.name);
            }
            else
            {
                //update scripts
                var tombScrapScript = tombObj.GetComponent<TombScrap>();
                tombScrapScript.scrapVal = scrapValue;
                tombScrapScript.enemyName = enemyKilled_Id.GetEnemyName();
                tombScrapScript.playerName = playerThatKilled.playerUsername;
                tombScrapScript.meshIndex = mesh;
                tombScrapScript.matIndex = mat;
                tombScrapScript.OnSpawnInit(saveLoaded: false);
            }
            Utils.DebugLog("Tombstone Spawned! Killer: " + playerThatKilled.playerUsername + ", Enemy: " + enemyKilled_Id.GetEnemyName());
        }

        //
        // VFX EFFECTS
        //
        public void PlayHitmarkerLocal(GameNetcodeStuff.PlayerControllerB playerController)
        {
            //Play Hitmark SFX
            if (playHitmarkSfx)
            {
                // Any early return here ends the whole method, so a missing clip or audio source
                // also skips the visual hitmarker below.
                if (!hitmarkSfx[0])
                {
                    Utils.DebugLog("ERROR: PlayHitmarkerLocal() => hitmarkSfx[0] = NULL");
                    return;
                }

                //play sound on client
                if (!playerAudioSource)
                {
                    //cache the players audio source
                    if (!playerController.movementAudio)
                    {
                        Utils.DebugLog("ERROR: PlayHitmarkerLocal() => playerController.movementAudio = NULL");
                        return;
                    }

                    playerAudioSource = playerController.movementAudio;
                }

                // Played as a one-shot at three times the clip's volume, so rapid hits overlap
                // instead of cutting each other off.
                playerAudioSource.PlayOneShot(hitmarkSfx[0], 3f);
                Utils.DebugLog("Play Hitmark sound effect on local client");
            }

            //Play Hitmark VFX
            if (showHitmarkVfx)
            {
                if (!playerHitmarkAnimator)
                {
                    Utils.DebugLog("ERROR: PlayHitmarkerLocal() => playerHitmarkAnimator = NULL");
                    return;
                }

                // Restarting the state on layer 0 at normalized time 0 replays the animation from
                // its start even if it is still running.
                playerHitmarkAnimator.Play("HitmarkAnim", 0, 0f);
                Utils.DebugLog("Play Hitmark effect on local client");
            }
        }

        public void PlayReactionAfterKillLocal(GameNetcodeStuff.PlayerControllerB playerController)
        {
            // Each check here logs and returns, so a disabled flag or a missing player, clip or
            // audio source skips the sound without an error.
            if (!playerReactionAKSfx)
                return;

            if (!playerController)
            {
                Utils.DebugLog("ERROR: PlayReactionAfterKillLocal() => playerController = NULL");
                return;
            }

            if (!playerReactionSfx[0])
            {
                Utils.DebugLog("ERROR: PlayReactionAfterKillLocal() => playerReactionSfx[0] = NULL");
                return;
            }

            if (!playerController.movementAudio)
            {
                Utils.DebugLog("ERROR: PlayReactionAfterKillLocal() => playerController.movementAudio = NULL");
                return;
            }

            // Plays through the killer's own movementAudio at normal volume.
            playerController.movementAudio.PlayOneShot(playerReactionSfx[0], 1f);
            Utils.DebugLog("Playing reaction for killing an enemy: " + playerController.playerUsername);
        }
    }
}
