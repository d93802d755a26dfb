// Stand-in for Netcode for GameObjects (Unity): the [Rpc] attribute and its parameters. An [Rpc]
// method is an ordinary method here: calling it runs its body in this process, as host mode does for
// the host's own client, and the sender is always client 0. Not Unity's code; written for this
// project's callers.
using System;

namespace Unity.Netcode
{
    public enum SendTo { Owner, Server = 2, ClientsAndHost = 7, SpecifiedInParams }

    public enum RpcTargetUse { Temp }

    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public RpcAttribute(SendTo target) { }
    }

    // A target names a client; here there is only client 0, so it carries nothing.
    public class BaseRpcTarget
    {
        internal BaseRpcTarget() { }
    }

    public static class RpcTarget
    {
        public static BaseRpcTarget Single(ulong clientId, RpcTargetUse use) => new BaseRpcTarget();
    }

    public struct RpcReceiveParams
    {
        public ulong SenderClientId;
    }

    public struct RpcParams
    {
        public RpcReceiveParams Receive;

        public static implicit operator RpcParams(BaseRpcTarget target) => default;
    }
}
