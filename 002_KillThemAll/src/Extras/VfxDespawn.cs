using UnityEngine;

namespace KillThemAll.Extras;

/// <summary>
/// Added to a visual effect object, this destroys that object about three seconds after it first
/// updates.
/// </summary>
public class VfxDespawn : MonoBehaviour
{
    float waittimer = 3;

    // Start is called before the first frame update
    void Start()
    {
        waittimer = 3;
    }

    // Update is called once per frame
    void Update()
    {
        waittimer -= Time.deltaTime;
        if (waittimer <= 0) Object.Destroy(gameObject);
    }
}
