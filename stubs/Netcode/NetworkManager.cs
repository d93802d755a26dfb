// Stand-in for Netcode for GameObjects (Unity): NetworkManager in one process, as Unity's host mode
// runs it. There is no transport to another process: the host has only its own client 0, a server
// listens for nobody, and a client is told one frame later that it got no connection. No socket is
// opened and no address is resolved. Not Unity's code; written for this project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkConfig
    {
        public NetworkTransport NetworkTransport;
        public GameObject PlayerPrefab;
        public bool EnableSceneManagement = true;
        public bool ConnectionApproval;
        public byte[] ConnectionData = new byte[0];
    }

    public readonly struct NetworkTime
    {
        public NetworkTime(double time) { Time = time; }
        public double Time { get; }
    }

    public class NetworkManager : MonoBehaviour
    {
        public struct ConnectionApprovalRequest
        {
            public byte[] Payload;
            public ulong ClientNetworkId;
        }

        public class ConnectionApprovalResponse
        {
            public bool Approved;
            public bool CreatePlayerObject;
            public string Reason;
        }

        public const ulong ServerClientId = 0;
        public static NetworkManager Singleton { get; private set; }

        public NetworkConfig NetworkConfig = new NetworkConfig();
        public Action<ConnectionApprovalRequest, ConnectionApprovalResponse> ConnectionApprovalCallback;
        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;

        readonly List<GameObject> networkPrefabs = new List<GameObject>();
        readonly List<ulong> connectedClientsIds = new List<ulong>();
        readonly List<NetworkObject> spawnedObjects = new List<NetworkObject>();

        public bool IsServer { get; private set; }
        public bool IsListening { get; private set; }
        public ulong LocalClientId { get; private set; }
        public string DisconnectReason { get; private set; } = "";
        public IReadOnlyList<ulong> ConnectedClientsIds => connectedClientsIds;
        /// <summary>
        /// In this stub, server time is the process's own game time, Time.timeAsDouble. In Unity's
        /// Netcode it is the network time kept in step with the server.
        /// </summary>
        public NetworkTime ServerTime => new NetworkTime(Time.timeAsDouble);

        void OnEnable() { Singleton = this; }

        void OnDestroy()
        {
            if (IsListening) Shutdown();
            if (ReferenceEquals(Singleton, this)) Singleton = null;
        }

        public void AddNetworkPrefab(GameObject prefab)
        {
            if (!networkPrefabs.Contains(prefab)) networkPrefabs.Add(prefab);
        }

        public bool StartHost()
        {
            if (!CanStart("Host")) return false;
            IsServer = IsListening = true;
            connectedClientsIds.Add(ServerClientId);
            // The host's own player does not pass through the approval callback.
            if (NetworkConfig.PlayerPrefab != null)
            {
                GameObject player = Instantiate(NetworkConfig.PlayerPrefab, Vector3.zero, Quaternion.identity);
                player.GetComponent<NetworkObject>().SpawnAsPlayerObject(ServerClientId);
            }
            OnClientConnectedCallback?.Invoke(ServerClientId);
            return true;
        }

        public bool StartServer()
        {
            if (!CanStart("Server")) return false;
            IsServer = IsListening = true;
            return true;
        }

        public bool StartClient()
        {
            if (!CanStart("Client")) return false;
            IsListening = true;
            StartCoroutine(ConnectFails());
            return true;
        }

        bool CanStart(string what)
        {
            if (IsListening)
            {
                Debug.LogWarning("[Netcode] Cannot start " + what + " while an instance is already running");
                return false;
            }
            LocalClientId = ServerClientId;
            DisconnectReason = "";
            return true;
        }

        IEnumerator ConnectFails()
        {
            yield return null;
            if (!IsListening || IsServer) yield break;
            ulong id = LocalClientId;
            OnClientDisconnectCallback?.Invoke(id);
            if (IsListening) Shutdown();
        }

        public void Shutdown()
        {
            foreach (NetworkObject obj in spawnedObjects.ToArray()) obj.Despawn(true);
            spawnedObjects.Clear();
            connectedClientsIds.Clear();
            IsServer = IsListening = false;
        }

        internal void AddSpawned(NetworkObject obj) { spawnedObjects.Add(obj); }

        internal void RemoveSpawned(NetworkObject obj) { spawnedObjects.Remove(obj); }
    }
}
