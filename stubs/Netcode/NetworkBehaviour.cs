// Stand-in for Netcode for GameObjects (Unity): NetworkBehaviour, the base of the game's networked
// scripts; it answers from its NetworkObject and the NetworkManager. Not Unity's code; written for
// this project's callers.
using UnityEngine;

namespace Unity.Netcode
{
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        NetworkObject networkObject;

        public NetworkObject NetworkObject
        {
            get
            {
                if (ReferenceEquals(networkObject, null)) networkObject = GetComponent<NetworkObject>();
                return networkObject;
            }
        }

        public NetworkManager NetworkManager => NetworkObject != null ? NetworkObject.NetworkManager : NetworkManager.Singleton;
        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsOwner => NetworkManager != null && OwnerClientId == NetworkManager.LocalClientId;
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
        public ulong OwnerClientId => NetworkObject != null ? NetworkObject.OwnerClientId : NetworkManager.ServerClientId;

        internal void SetNetworkObject(NetworkObject obj) { networkObject = obj; }

        public virtual void OnNetworkSpawn() { }

        public virtual void OnNetworkDespawn() { }

        public virtual void OnDestroy() { }
    }
}
