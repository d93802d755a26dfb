// Stand-in for Unity Transport (com.unity.transport / Netcode's UnityTransport): it takes the
// connection data and keeps none of it; it opens no socket and resolves no address. Not Unity's
// code; written for this project's callers.
using UnityEngine;

namespace Unity.Netcode
{
    public abstract class NetworkTransport : MonoBehaviour
    {
    }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : NetworkTransport
    {
        public void SetConnectionData(string ipv4Address, ushort port, string listenAddress = null) { }
    }
}
