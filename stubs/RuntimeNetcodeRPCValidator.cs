// Stand-in for the RuntimeNetcodeRPCValidator mod (not served by any registry): it binds network
// behaviours to objects, now and as they are spawned.
using Unity.Netcode;
using UnityEngine;

namespace RuntimeNetcodeRPCValidator
{
    public class NetcodeValidator
    {
        public NetcodeValidator(string pluginGUID) { }

        /// <summary>RPCs are plain calls in the stand-in networking, so there is no RPC to patch.</summary>
        public void PatchAll() { }

        /// <summary>Adds a TBehaviour to each object holding a TTarget: those in the scene now and each one spawned later.</summary>
        public void BindToPreExistingObjectByBehaviour<TBehaviour, TTarget>() where TBehaviour : NetworkBehaviour where TTarget : Component
        {
            foreach (var target in Object.FindObjectsByType<TTarget>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                Bind<TBehaviour>(target.gameObject);
            NetworkObject.Spawned += spawned =>
            {
                if (spawned.GetComponent<TTarget>())
                    Bind<TBehaviour>(spawned.gameObject);
            };
        }

        private static void Bind<TBehaviour>(GameObject target) where TBehaviour : NetworkBehaviour
        {
            if (!target.GetComponent<TBehaviour>())
                target.AddComponent<TBehaviour>();
        }
    }
}
