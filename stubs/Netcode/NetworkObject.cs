// Stand-in for Netcode for GameObjects (Unity): NetworkObject. Spawn calls OnNetworkSpawn of the
// NetworkBehaviours on its GameObject, Despawn calls OnNetworkDespawn (and destroys the object when
// asked); destroying a spawned object despawns it as well. Not Unity's code; written for this
// project's callers.
using System;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkObject : MonoBehaviour
    {
        NetworkManager manager;
        NetworkBehaviour[] behaviours;

        public bool IsSpawned { get; private set; }
        public ulong OwnerClientId { get; private set; }
        public NetworkManager NetworkManager => manager != null ? manager : NetworkManager.Singleton;

        /// <summary>
        /// The destroyWithScene argument is ignored here. In Unity's Netcode it decides whether
        /// unloading the scene destroys the object.
        /// </summary>
        public void Spawn(bool destroyWithScene = false) { SpawnOwnedBy(NetworkManager.ServerClientId); }

        /// <summary>
        /// This stub also ignores destroyWithScene here, as in Spawn.
        /// </summary>
        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false) { SpawnOwnedBy(clientId); }

        void SpawnOwnedBy(ulong owner)
        {
            NetworkManager nm = NetworkManager.Singleton;
            if (nm == null || !nm.IsListening || !nm.IsServer) throw new InvalidOperationException("Only a running server can spawn NetworkObjects");
            if (IsSpawned) throw new InvalidOperationException("Object is already spawned");
            manager = nm;
            OwnerClientId = owner;
            nm.AddSpawned(this);
            IsSpawned = true;
            behaviours = GetComponents<NetworkBehaviour>();
            foreach (NetworkBehaviour b in behaviours) b.SetNetworkObject(this);
            foreach (NetworkBehaviour b in behaviours)
            {
                try { b.OnNetworkSpawn(); }
                catch (Exception e) { Debug.LogError(e); }
            }
        }

        public void Despawn(bool destroy = true)
        {
            if (!IsSpawned) return;
            DespawnNow();
            if (destroy) Destroy(gameObject);
        }

        void DespawnNow()
        {
            IsSpawned = false;
            manager.RemoveSpawned(this);
            foreach (NetworkBehaviour b in behaviours)
            {
                try { b.OnNetworkDespawn(); }
                catch (Exception e) { Debug.LogError(e); }
            }
        }

        void OnDestroy()
        {
            if (IsSpawned) DespawnNow();
        }
    }
}
