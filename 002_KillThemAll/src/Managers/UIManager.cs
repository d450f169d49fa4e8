/*
 * A lazily created singleton that builds and shows HUD notifications for kills and bounties. The
 * Prepare methods gather names and rewards and send a server RPC through the UIEmitter on player
 * 0. The Show methods display the result: each copies a template from notificationElementObj under
 * one of two layout parents made in Initialise, fills three text children, and attaches
 * ElementDespawn to remove it after the given seconds. The Show methods log and return if
 * Initialise has not created their parent. notificationElementObj must hold the kill template at
 * index 0 and the bounty template at index 1.
 */
using GameNetcodeStuff;
using HarmonyLib;
using KillThemAll.Extras;
using KillThemAll.Models;
using KillThemAll.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace KillThemAll.Managers;

internal class UIManager
{
    private const string modGUID = "KillThemAll.UIManager";
    private static UIManager _instance;
    /// <summary>
    /// Created on first access and reused after that.
    /// </summary>
    public static UIManager Instance => _instance ?? (_instance = new UIManager());

    #region Notification

    public void PrepareOnKillServerRPC_Notification(ulong objectKilled_Id, ulong playerThatKilled_Id)
    {
        Utils.DebugLog("Preparing server rpc call for kill notification");
        // The killed object's ID must be registered in NetworkObjectIDToEnemyAI and carry a
        // KillableEnemy component, because the lookup result is dereferenced directly.
        KillableEnemy enemyKilled = KillableEnemyManager.Instance.NetworkObjectIDToEnemyAI.GetValueSafe(objectKilled_Id).gameObject.GetComponent<KillableEnemy>();
        string enemyName = enemyKilled.gameObject.name;
        string playerName = Utils.GetPlayerClassFromNetID(playerThatKilled_Id).playerUsername;

        // remove unnecessary text from the name "OutsideEnemy(Clone) / Enemy (Clone)" etc
        enemyName = enemyName.Replace("Enemy", "");
        // Example: "BeetleEnemy(Clone)" becomes "Beetle(Clone)" and then "Beetle".
        enemyName = enemyName.Replace("(Clone)", "");
        enemyName = enemyName.Replace(".prefab", "");

        // Bounty kills stay on screen for 6 seconds and ordinary kills for 4.
        StartOfRound.Instance.allPlayerScripts[0].GetComponent<UIEmitter>().DoNotificationOnKillServerRpc(enemyName, playerName, enemyKilled.Reward, enemyKilled.isBounty, enemyKilled.isBounty ? 6 : 4);
    }

    public void PrepareOnBountyServerRPC_Notification(string enemyName, int rewardAmount)
    {
        Utils.DebugLog("Preparing server rpc call for bounty notification");
        // Bounty announcements stay on screen for 8 seconds.
        StartOfRound.Instance.allPlayerScripts[0].GetComponent<UIEmitter>().DoNotificationOnBountyServerRpc(enemyName, rewardAmount, 8);
    }

    #endregion

    /// <summary>
    /// Template elements that the Show methods copy; this class never fills the list.
    /// </summary>
    public List<GameObject> notificationElementObj;

    private Transform topNotificationParent;
    private Transform sideNotificationParent;

    /// <summary>
    /// Each parent is created only while its field is null, so repeated calls do not stack parents.
    /// If a parent has been destroyed, Unity's null check makes it be rebuilt.
    /// </summary>
    public void Initialise()
    {
        // Right side HUD
        if (!sideNotificationParent)
        {
            var notificationParentObj = new GameObject("SideNotificationParent");
            // The HUD path must exist, or Find returns null and reading .transform throws.
            notificationParentObj.transform.SetParent(GameObject.Find("Systems/UI/Canvas/IngamePlayerHUD/TopLeftCorner/Self").transform, false);
            var vertical = notificationParentObj.AddComponent<VerticalLayoutGroup>();
            vertical.transform.localPosition = new Vector3(-30f, -75, 0);
            // Negative x and z scale mirrors the group on those axes.
            vertical.transform.localScale = new Vector3(-0.2f, 0.2f, -0.2f);

            vertical.spacing = 15;
            vertical.childAlignment = TextAnchor.UpperCenter;
            // New elements are added as the last child, so reversing the order puts the newest
            // notification at the top.
            vertical.reverseArrangement = true;
            // Children keep their own sizes; the layout only positions them.
            vertical.childControlWidth = false;
            vertical.childControlHeight = false;
            vertical.childForceExpandWidth = false;
            vertical.childForceExpandHeight = false;

            sideNotificationParent = notificationParentObj.transform;

            Utils.DebugLog("sideNotificationParent added " + sideNotificationParent.name + ", its parent is " + sideNotificationParent.transform.parent.name);
        }

        // Center Top HUD
        if (!topNotificationParent)
        {
            var notificationParentObj = new GameObject("topNotificationParent");
            // Placed beside the inventory canvas group under the same HUD parent.
            var parentTransform = HUDManager.Instance.Inventory.canvasGroup.transform.parent;
            notificationParentObj.transform.SetParent(parentTransform, false);
            var vertical = notificationParentObj.AddComponent<VerticalLayoutGroup>();
            vertical.transform.localPosition = new Vector3(0, 150, 0);
            vertical.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);

            vertical.spacing = 15;
            vertical.childAlignment = TextAnchor.UpperCenter;
            vertical.reverseArrangement = true;
            vertical.childControlWidth = false;
            vertical.childControlHeight = false;
            vertical.childForceExpandWidth = false;
            vertical.childForceExpandHeight = false;

            topNotificationParent = notificationParentObj.transform;
            Utils.DebugLog("topNotificationParent added " + topNotificationParent.name + ", its parent is " + topNotificationParent.transform.parent.name);
        }
    }

    public void ShowEnemyKilledNotfication(string enemyName, string playerThatKilledName, int rewardForKill, bool isBounty, int secondsOnScreen)
    {
        if (!sideNotificationParent)
        {
            Utils.DebugLog("ERROR: UIManager() => sideNotificationParent = NULL");
            return;
        }

        // Passing false keeps the template's local transform under the new parent.
        GameObject notificationElement = UnityEngine.Object.Instantiate(notificationElementObj[0], sideNotificationParent, false);

        if (!notificationElement)
        {
            Utils.DebugLog("ERROR: UIManager() => notificationElement = NULL");
            return;
        }

        notificationElement.SetActive(true);
        notificationElement.transform.localPosition = new Vector3(0, 0, 0);

        // Prepare bounty notification
        if (!isBounty)
        {
            notificationElement.transform.GetChild(0).gameObject.SetActive(false);
            notificationElement.transform.GetChild(1).GetComponent<TMPro.TMP_Text>().fontSize = 50;
            notificationElement.transform.GetChild(2).GetComponent<TMPro.TMP_Text>().fontSize = 50;

            notificationElement.transform.GetChild(1).GetComponent<TMPro.TMP_Text>().text = $"{playerThatKilledName} killed {enemyName}";
            notificationElement.transform.GetChild(2).GetComponent<TMPro.TMP_Text>().text = "The Company values its tomb at " + rewardForKill;
            notificationElement.transform.GetChild(1).gameObject.SetActive(true);
            notificationElement.transform.GetChild(2).gameObject.SetActive(true);
        }
        else
        {
            notificationElement.transform.GetChild(0).GetComponent<TMPro.TMP_Text>().fontSize = 55;
            notificationElement.transform.GetChild(1).GetComponent<TMPro.TMP_Text>().fontSize = 45;
            notificationElement.transform.GetChild(2).GetComponent<TMPro.TMP_Text>().fontSize = 38;

            notificationElement.transform.GetChild(0).GetComponent<TMPro.TMP_Text>().text = $"BOUNTY {enemyName.ToUpper()} KILLED";
            notificationElement.transform.GetChild(1).GetComponent<TMPro.TMP_Text>().text = $"{playerThatKilledName} stompped it 6 feet down!";
            notificationElement.transform.GetChild(2).GetComponent<TMPro.TMP_Text>().text = "The Company values it at " + rewardForKill;
            notificationElement.transform.GetChild(0).gameObject.SetActive(true);
            notificationElement.transform.GetChild(1).gameObject.SetActive(true);
            notificationElement.transform.GetChild(2).gameObject.SetActive(true);

        }

        var notificationElementAnimator = notificationElement.GetComponent<Animator>();
        // Without an Animator, no ElementDespawn is added and the element stays on screen.
        if (!notificationElementAnimator)
        {
            Utils.DebugLog("ERROR: UIManager() => notificationElementAnimator = NULL");
            return;
        }

        var desp = notificationElement.AddComponent<ElementDespawn>();
        // The int seconds become ElementDespawn's float countdown before its end animation.
        desp.StartTimer(secondsOnScreen, notificationElementAnimator);
    }

    /// <summary>
    /// Shows the bounty start announcement in the top-center parent, using template 1.
    /// </summary>
    public void ShowEnemyBountyNotfication(string enemyName, int rewardForKill, int secondsOnScreen)
    {
        if (!topNotificationParent)
        {
            Utils.DebugLog("ERROR: UIManager() => topNotificationParent = NULL");
            return;
        }

        GameObject notificationElement = UnityEngine.Object.Instantiate(notificationElementObj[1], topNotificationParent, false);

        if (!notificationElement)
        {
            Utils.DebugLog("ERROR: UIManager() => notificationElement = NULL");
            return;
        }

        notificationElement.SetActive(true);
        notificationElement.transform.localPosition = new Vector3(0, 0, 0);

        notificationElement.transform.GetChild(0).GetComponent<TMPro.TMP_Text>().fontSize = 80;
        notificationElement.transform.GetChild(1).GetComponent<TMPro.TMP_Text>().fontSize = 50;
        notificationElement.transform.GetChild(2).GetComponent<TMPro.TMP_Text>().fontSize = 50;

        notificationElement.transform.GetChild(0).GetComponent<TMPro.TMP_Text>().text = "bounty Has Awoken".ToUpper();
        notificationElement.transform.GetChild(1).GetComponent<TMPro.TMP_Text>().text = $"Find and kill {enemyName}";
        notificationElement.transform.GetChild(2).GetComponent<TMPro.TMP_Text>().text = $"The Company will reward with {rewardForKill} for its tomb!";

        notificationElement.transform.GetChild(0).gameObject.SetActive(true);
        notificationElement.transform.GetChild(1).gameObject.SetActive(true);
        notificationElement.transform.GetChild(2).gameObject.SetActive(true);

        var notificationElementAnimator = notificationElement.GetComponent<Animator>();
        if (!notificationElementAnimator)
        {
            Utils.DebugLog("ERROR: UIManager() => notificationElementAnimator = NULL");
            return;
        }

        var desp = notificationElement.AddComponent<ElementDespawn>();
        desp.StartTimer(secondsOnScreen, notificationElementAnimator);
    }
}
