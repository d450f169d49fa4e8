// Stand-in for Unity's networking library, Unity.Netcode (not served by any registry). One process
// is host, server and the only client, so an RPC is a plain call. Spawning gives a network object the
// next id and a place in SpawnedObjects; despawning goes through NetworkSpawnManager.DespawnObject.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsServer { get; private set; }
        public NetworkSpawnManager SpawnManager { get; private set; }

        public bool StartHost()
        {
            Singleton = this;
            IsHost = IsServer = true;
            SpawnManager = new NetworkSpawnManager();
            return true;
        }
    }

    public class NetworkSpawnManager
    {
        internal ulong lastId;

        public Dictionary<ulong, NetworkObject> SpawnedObjects { get; } = new Dictionary<ulong, NetworkObject>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void DespawnObject(NetworkObject networkObject, bool destroyObject = false)
        {
            SpawnedObjects.Remove(networkObject.NetworkObjectId);
            if (destroyObject)
                UnityEngine.Object.Destroy(networkObject.gameObject);
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        /// <summary>Raised for each object spawned, so bindings reach it.</summary>
        internal static event Action<NetworkObject> Spawned;

        public ulong NetworkObjectId { get; private set; }

        public void Spawn(bool destroyWithScene = false)
        {
            var spawnManager = NetworkManager.Singleton.SpawnManager;
            // A second Spawn of the same object takes a new id and leaves the old one in
            // SpawnedObjects; Netcode rejects spawning an object twice.
            NetworkObjectId = ++spawnManager.lastId;
            spawnManager.SpawnedObjects[NetworkObjectId] = this;
            Spawned?.Invoke(this);
        }

        public void Despawn(bool destroy = true) => NetworkManager.Singleton.SpawnManager.DespawnObject(this, destroy);
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkObject NetworkObject
        {
            get
            {
                var node = transform;
                while (node != null && !node.GetComponent<NetworkObject>())
                    node = node.parent;
                return node?.GetComponent<NetworkObject>();
            }
        }

        public ulong NetworkObjectId => NetworkObject.NetworkObjectId;
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsHost => NetworkManager.IsHost;
        public bool IsServer => NetworkManager.IsServer;
        /// <summary>
        /// True whenever this process is host; Netcode compares the object's owner with the local
        /// client instead.
        /// </summary>
        public bool IsOwner => NetworkManager.IsHost;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }
}
