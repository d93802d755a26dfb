// Stand-in for Netcode for GameObjects (Unity): the [Rpc] attribute and its parameters. An [Rpc]
// method is an ordinary method here: calling it runs its body in this process, as host mode does for
// the host's own client, and the sender is always client 0. Not Unity's code; written for this
// project's callers.
using System;
using System.Collections.Generic;

namespace Unity.Netcode
{
    public enum SendTo { Owner, NotOwner, Server, NotServer, Me, NotMe, Everyone, ClientsAndHost, SpecifiedInParams }

    public enum RpcTargetUse { Temp, Persistent }

    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public RpcAttribute(SendTo target) { Target = target; }
        public SendTo Target { get; }
    }

    public class BaseRpcTarget
    {
        internal BaseRpcTarget(params ulong[] clientIds) { ClientIds = clientIds; }
        public IReadOnlyList<ulong> ClientIds { get; }
    }

    public static class RpcTarget
    {
        public static BaseRpcTarget Single(ulong clientId, RpcTargetUse use) => new BaseRpcTarget(clientId);
    }

    public struct RpcSendParams
    {
        public BaseRpcTarget Target;
    }

    public struct RpcReceiveParams
    {
        public ulong SenderClientId;
    }

    public struct RpcParams
    {
        public RpcSendParams Send;
        public RpcReceiveParams Receive;

        public static implicit operator RpcParams(BaseRpcTarget target) => new RpcParams { Send = new RpcSendParams { Target = target } };
    }
}
