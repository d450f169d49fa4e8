/*
 * Counts down a notification's on-screen time every frame, then plays the "NotificationEnd"
 * animation on layer 0 and destroys its own GameObject one second later. StartTimer must run
 * before the first Update, because Update uses the animator it stores.
 */
using UnityEngine;

namespace KillThemAll.Extras;

internal class ElementDespawn : MonoBehaviour
{
    float waittimer = 3f;
    /// <summary>
    /// Separates the two countdowns: false while the display time runs, true during the one-second
    /// end animation.
    /// </summary>
    bool isPlayingEnd = false;
    Animator animator;

    public void StartTimer(float time, Animator animator)
    {
        Utils.DebugLog("StartTimer for despawn ui " + name);
        waittimer = time;
        this.animator = animator;
    }

    private void Update()
    {
        waittimer -= Time.deltaTime;

        if (waittimer <= 0 && !isPlayingEnd)
        {
            animator.Play("NotificationEnd", 0);
            isPlayingEnd = true;
            // Reuses the same timer for a one-second wait so the end animation can play before the
            // object is destroyed.
            waittimer = 1;
        }
        else if (isPlayingEnd && waittimer <= 0)
        {
            Utils.DebugLog("Destroying notificationElement");
            Destroy(gameObject);
        }
    }
}
