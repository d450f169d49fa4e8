/*
 * A grabbable tomb item that shows an enemy name and a player name on text children and picks its
 * mesh and material by index. OnSpawnInit sets grab and location flags, falls back to the
 * manager's tomb item properties, assigns a random id if none is set, and calls UpdateObject to
 * apply value, mesh, material and text. Saving stores the tomb's fields through
 * KillThemAll.instance under the current save file and returns only the id. Loading reads them
 * back by that id and then re-runs OnSpawnInit with saveLoaded true. Update keeps the base
 * cooldown, battery and ownership handling but replaces the falling logic and spawns a landing
 * effect once.
 */
using System;
using GameNetcodeStuff;
using KillThemAll.Managers;
using UnityEngine;

namespace KillThemAll.Extras;

public class TombScrap : GrabbableObject
{
    /// <summary>
    /// Set in OnSpawnInit and cleared by OnHitGround; while it is true, FallWithCurve leaves the
    /// rotation unchanged.
    /// </summary>
    public bool HasJustSpawned = false;

    /// <summary>
    /// -1 means unassigned; OnSpawnInit then picks a random integer from 0 to 99998, because the
    /// int overload of Random.Range excludes its upper bound.
    /// </summary>
    public int id = -1;
    /// <summary>
    /// Indexes into itemProperties.meshVariants and materialVariants, so both must hold valid
    /// indexes before UpdateObject runs.
    /// </summary>
    public int meshIndex = -1;
    public int matIndex = -1;
    /// <summary>
    /// -1 keeps the item's current scrapValue; any other value overrides it in UpdateObject.
    /// </summary>
    public int scrapVal = -1;
    public string enemyName = "";
    public string playerName = "";

    public void OnSpawnInit(bool saveLoaded = false)
    {
        // A fallTime of 1 counts as already landed, so the next unheld Update snaps the tomb to
        // targetFloorPosition and spawns the drop effect once.
        fallTime = 1f;

        grabbable = true;
        isInFactory = true;
        grabbableToEnemies = true;

        // Only tombs restored from a save or from join data are marked as kept between rounds and
        // placed in the ship.
        if (saveLoaded)
        {
            scrapPersistedThroughRounds = true;
            isInElevator = true;
            isInShipRoom = true;
        }

        if (!itemProperties)
            itemProperties = KillableEnemyManager.Instance.enemyTomb;

        // Lets the item carry a saved integer, which is the id returned by GetItemDataToSave.
        itemProperties.saveItemVariable = true;

        customGrabTooltip = "Grab Tomb : [E]";
        mainObjectRenderer = GetComponent<MeshRenderer>();

        HasJustSpawned = true;
        if (id == -1)
            id = UnityEngine.Random.Range(0, 99999);

        UpdateObject();
        enabled = true;
    }

    /// <summary>
    /// The game keeps only the returned id; the names and variant indexes are written to the mod's
    /// own store under the current save file name.
    /// </summary>
    public override int GetItemDataToSave()
    {
        KillThemAll.instance.SaveTombScrapOnShip(GameNetworkManager.Instance.currentSaveFileName, id, meshIndex, matIndex, enemyName, playerName);
        return id;
    }

    /// <summary>
    /// If no tomb is stored under this id, the method returns before OnSpawnInit, leaving the
    /// default -1 indexes and empty names.
    /// </summary>
    public override void LoadItemSaveData(int saveDataID)
    {
        var loadedTomb = KillThemAll.instance.GetTombById(saveDataID, GameNetworkManager.Instance.currentSaveFileName);
        if (loadedTomb == null)
        {
            if (Utils.isHost)
                Utils.DebugLog("not found saved tomb with id of: " + saveDataID);

            return;
        }

        this.enemyName = loadedTomb.enemyName;
        this.playerName = loadedTomb.playerThatKilled;
        this.meshIndex = loadedTomb.meshIndex;
        this.matIndex = loadedTomb.matIndex;
        Utils.DebugLog("Tomb saved loaded: " + saveDataID);

        OnSpawnInit(true);
    }

    public void LoadItemSaveDataOnJoin(string enemyName, string playerName, int meshIndex, int matIndex)
    {
        // A non-empty enemyName means the data is already loaded, so repeated join data for the
        // same tomb is ignored.
        if (this.enemyName != "")
            return;

        this.enemyName = enemyName;
        this.playerName = playerName;
        this.meshIndex = meshIndex;
        this.matIndex = matIndex;
        Utils.DebugLog("Tomb saved loaded");

        OnSpawnInit(true);
    }

    public override void Update()
    {
        if (currentUseCooldown >= 0f)
        {
            currentUseCooldown -= Time.deltaTime;
        }
        if (IsOwner)
        {
            if(isBeingUsed && itemProperties.requiresBattery)
            {
                if(insertedBattery.charge > 0f)
                {
                    if (!itemProperties.itemIsTrigger)
                    {
                        insertedBattery.charge -= Time.deltaTime / itemProperties.batteryUsage;
                    }
                }else if(!insertedBattery.empty)
                {
                    insertedBattery.empty = true;
                    if (isBeingUsed)
                    {
                        UnityEngine.Debug.Log("Use up batteries local");
                        isBeingUsed = false;
                        UseUpBatteries();
                    }
                }
            }
            if (!wasOwnerLastFrame)
            {
                wasOwnerLastFrame = true;
            }
        }
        else if (wasOwnerLastFrame)
        {
            wasOwnerLastFrame = false;
        }
        // Held or parented tombs follow their holder, so the falling and landing logic is skipped.
        if (isHeld || parentObject != null)
        {
            return;
        }
        if (this.fallTime < 1f)
        {
            this.reachedFloorTarget = false;
            this.FallWithCurve();
            // Counts as hitting the ground once the tomb is within 0.1 units above its target
            // height and has not already hit it.
            if (base.transform.localPosition.y - this.targetFloorPosition.y < 0.1f && !this.hasHitGround)
            {
                this.PlayDropSFX();
                this.OnHitGround();
            }
        }
        else
        {
            // reachedFloorTarget is reset while falling and latches here, so the effect spawns
            // once per landing.
            if (!this.reachedFloorTarget)
            {
                this.reachedFloorTarget = true;

                Vector3 effectVector = new Vector3(transform.position.x, transform.position.y - 0.5f, transform.position.z); // effect spawns underground for some reason
                GameObject effect = UnityEngine.Object.Instantiate(KillableEnemyManager.Instance.tombDropEffect, effectVector, KillableEnemyManager.Instance.tombDropEffect.transform.rotation);
                effect.AddComponent<VfxDespawn>();
            }
            base.transform.localPosition = this.targetFloorPosition;
        }
    }

    /// <summary>
    /// Example: a start height of 10 and a target of 2 give a distance of 8, above 5, so the
    /// no-bounce curve is used. At 60 fps each frame adds 0.0167 * 6 / 8 = 0.0125 to fallTime, so
    /// the fall takes about 80 frames. Abs keeps the step positive when the target is above the
    /// start.
    /// </summary>
    public override void FallWithCurve()
    {
        float fallDistance = this.startFallingPosition.y - this.targetFloorPosition.y;
        // Uses the resting rotation, turned by floorYRot plus floorYOffset plus 90 degrees, only
        // after the first landing.
        if (!HasJustSpawned)
            transform.rotation = Quaternion.Euler(this.itemProperties.restingRotation.x, this.floorYRot + this.itemProperties.floorYOffset + 90f, this.itemProperties.restingRotation.z);
        if (fallDistance > 5f)
        {
            base.transform.localPosition = Vector3.Lerp(this.startFallingPosition, this.targetFloorPosition, StartOfRound.Instance.objectFallToGroundCurveNoBounce.Evaluate(this.fallTime));
        }
        else
        {
            base.transform.localPosition = Vector3.Lerp(this.startFallingPosition, this.targetFloorPosition, StartOfRound.Instance.objectFallToGroundCurve.Evaluate(this.fallTime));
        }
        this.fallTime += Mathf.Abs(Time.deltaTime * 6f / fallDistance);
    }

    public override void OnHitGround()
    {
        // Clearing the flag after the first landing makes later drops apply the resting rotation
        // in FallWithCurve.
        base.OnHitGround();
        if (HasJustSpawned)
            HasJustSpawned = false;
    }

    public void UpdateObject()
    {
        if (scrapVal != -1)
            scrapValue = scrapVal;

        SetScrapValue(scrapValue);

        GetComponent<MeshFilter>().mesh = itemProperties.meshVariants[meshIndex];
        GetComponent<MeshRenderer>().material = itemProperties.materialVariants[matIndex];

        // Depends on the prefab layout: child 1 of the tomb, then its child 0, holds the text
        // objects, with the enemy name at index 0 and the player name at index 2.
        Transform info = transform.GetChild(1).transform.GetChild(0).transform;

        info.GetChild(0).GetComponent<TMPro.TMP_Text>().text = enemyName;
        info.GetChild(2).GetComponent<TMPro.TMP_Text>().text = playerName;
    }
}
