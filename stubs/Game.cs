// Stand-in for the game the mods are loaded into (not served by any registry, and not rebuilt): the
// classes the mods name, with the fields they read. Singletons set Instance in Awake. The methods the
// mods patch exist and do the game's least part; the rest of their bodies are empty hooks.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public class EnemyAI : NetworkBehaviour
{
    public AudioSource creatureSFX;
    public AudioSource creatureVoice;
    public bool isEnemyDead;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Start() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Update() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void HitEnemy(int force = 1, PlayerControllerB playerWhoHit = null, bool playHitSFX = false) { }

    /// <summary>
    /// Only sets the flag, ignoring destroy; in the game, KillEnemy also stops the AI and plays the
    /// death, and despawns the enemy when destroy is true.
    /// </summary>
    public void KillEnemy(bool destroy = false) => isEnemyDead = true;
}

public class NutcrackerEnemyAI : EnemyAI
{
    public GameObject gunPrefab;
    public GameObject shotgunShellPrefab;
}

public class ButlerEnemyAI : EnemyAI
{
    public GameObject knifePrefab;
}

public class EnemyAICollisionDetect : MonoBehaviour { }

public class EnemyType : ScriptableObject
{
    public string enemyName;
    public GameObject enemyPrefab;
    public bool isOutsideEnemy;
}

public class SpawnableEnemyWithRarity
{
    public EnemyType enemyType;
}

public class SelectableLevel : ScriptableObject
{
    public List<SpawnableEnemyWithRarity> Enemies = new List<SpawnableEnemyWithRarity>();
    public List<SpawnableEnemyWithRarity> OutsideEnemies = new List<SpawnableEnemyWithRarity>();
}

public class EnemyVent : MonoBehaviour
{
    public Transform floorNode;
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public string playerUsername;
        public AudioSource movementAudio;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ConnectClientToPlayerObject() { }
    }
}

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance { get; private set; }

    public PlayerControllerB[] allPlayerScripts;
    public PlayerControllerB localPlayerController;
    public bool shipIsLeaving;
    public AnimationCurve objectFallToGroundCurve = new AnimationCurve();
    public AnimationCurve objectFallToGroundCurveNoBounce = new AnimationCurve();

    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnClientConnect(ulong clientId) { }
}

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance { get; private set; }

    public bool isSpawningEnemies;
    public GameObject[] outsideAINodes;
    public EnemyVent[] allEnemyVents;
    public Transform spawnedScrapContainer;

    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DespawnPropsAtEndOfRound(bool despawnAllItems = false) { }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; private set; }

    public string currentSaveFileName = "LCSaveFile1";

    private void Awake() => Instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }

    /// <summary>Asks each grabbable item of the scene whose Item saves a variable for its data.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveItemsInShip()
    {
        // Unlike the game, nothing is written to a save file: the value GetItemDataToSave returns
        // is dropped, as are each item's id, position and scrap value.
        foreach (var item in FindObjectsByType<GrabbableObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
            if (item.itemProperties && item.itemProperties.saveItemVariable)
                item.GetItemDataToSave();
    }
}

public class TimeOfDay : NetworkBehaviour
{
    public static TimeOfDay Instance { get; private set; }

    public float normalizedTimeOfDay;
    public int numberOfHours = 18;

    private void Awake() => Instance = this;
}

public class HUDElement
{
    public CanvasGroup canvasGroup;
}

public class HUDManager : NetworkBehaviour
{
    public static HUDManager Instance { get; private set; }

    public HUDElement Inventory = new HUDElement();

    private void Awake() => Instance = this;
}

public class Terminal : NetworkBehaviour
{
    public SelectableLevel[] moonsCatalogueList;
    public int groupCredits;
    public int numberOfItemsInDropship;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }

    /// <summary>
    /// Empty, so groupCredits keeps its value; in the game this RPC sets the group's credits and
    /// sends them to the clients.
    /// </summary>
    public void SyncGroupCreditsServerRpc(int newGroupCredits, int numItemsInShip) { }
}

public class DeleteFileButton : MonoBehaviour
{
    public int fileToDelete;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DeleteFile() { }
}

public class Item : ScriptableObject
{
    public GameObject spawnPrefab;
    public bool saveItemVariable;
    public Mesh[] meshVariants;
    public Material[] materialVariants;
    public bool requiresBattery;
    public bool itemIsTrigger;
    public float batteryUsage;
    public Vector3 restingRotation;
    public int floorYOffset;
}

public class Battery
{
    public float charge;
    public bool empty;
}

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public int scrapValue;
    public bool grabbable;
    public bool grabbableToEnemies;
    public bool isInFactory;
    public bool isInElevator;
    public bool isInShipRoom;
    public bool scrapPersistedThroughRounds;
    public string customGrabTooltip;
    public MeshRenderer mainObjectRenderer;
    public float currentUseCooldown;
    public bool isBeingUsed;
    public Battery insertedBattery;
    public bool wasOwnerLastFrame;
    public bool isHeld;
    public Transform parentObject;
    public float fallTime;
    public bool reachedFloorTarget;
    public bool hasHitGround;
    public Vector3 targetFloorPosition;
    public Vector3 startFallingPosition;
    public int floorYRot;

    /// <summary>Takes the floor position from where the item stands.</summary>
    public virtual void Start() => startFallingPosition = targetFloorPosition = transform.localPosition;

    public virtual void Update() { }

    public virtual void FallWithCurve() { }

    public virtual void OnHitGround() { }

    public void PlayDropSFX() { }

    public virtual void UseUpBatteries() { }

    public void SetScrapValue(int setValueTo) => scrapValue = setValueTo;

    public virtual int GetItemDataToSave() => 0;

    public virtual void LoadItemSaveData(int saveData) { }
}

public class Landmine : NetworkBehaviour
{
    public AudioSource mineAudio;
    public AudioSource mineFarAudio;
    public Animator mineAnimator;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PressMineServerRpc() { }
}
