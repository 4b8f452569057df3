// Stand-in for Unity Netcode for GameObjects: one host session (server and local client, client id 0). Other
// players are objects the host holds for other client ids. RPC attributes keep their meaning through Harmony
// prefixes put on a behaviour's RPC methods when it spawns: [ServerRpc], [ClientRpc] and [Rpc(SendTo.Server,
// Everyone, ClientsAndHost)] run once on the host, [Rpc(SendTo.NotServer)] does not run here; an
// INetworkSerializable argument is written to a buffer and read back, as it would cross the wire.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace Unity.Netcode
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute { public bool RequireOwnership = true; }
    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }
    public enum SendTo { Owner, NotOwner, Server, NotServer, Me, NotMe, Everyone, ClientsAndHost }
    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public SendTo Target;
        public RpcAttribute(SendTo target) { Target = target; }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public bool IsServer { get; private set; }
        public bool IsHost => IsServer;
        /// <summary>
        /// True only on the host in this stub, which has no separate clients; in Netcode a
        /// connected client that is not the server is also a client.
        /// </summary>
        public bool IsClient => IsServer;
        public bool IsListening { get; private set; }
        public ulong LocalClientId => 0;
        /// <summary>The host, and the clients the host part has connected.</summary>
        public List<ulong> ConnectedClientsIds { get; } = new();
        public NetworkSpawnManager SpawnManager { get; } = new();

        public bool StartHost()
        {
            Singleton = this;
            IsServer = IsListening = true;
            ConnectedClientsIds.Clear();
            ConnectedClientsIds.Add(LocalClientId);
            return true;
        }

        /// <summary>
        /// Only the two flags are cleared here; connected ids, spawned objects and Singleton are
        /// kept, while Netcode despawns spawned objects on shutdown.
        /// </summary>
        public void Shutdown() { IsServer = IsListening = false; }
    }

    public class NetworkSpawnManager
    {
        public readonly Dictionary<ulong, NetworkObject> SpawnedObjects = new();
        internal ulong nextId = 1;
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong NetworkObjectId { get; private set; }
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsOwner => OwnerClientId == NetworkManager.Singleton?.LocalClientId;

        public void Spawn(bool destroyWithScene = false) => SpawnWithOwnership(NetworkManager.Singleton.LocalClientId, destroyWithScene);
        public void SpawnWithOwnership(ulong clientId, bool destroyWithScene = false)
        {
            var manager = NetworkManager.Singleton;
            if (manager == null || !manager.IsServer) throw new NotServerException("Only server can spawn NetworkObjects");
            // A second spawn returns silently here; Netcode throws a SpawnStateException for an
            // object already spawned.
            if (IsSpawned) return;
            NetworkObjectId = manager.SpawnManager.nextId++;
            OwnerClientId = clientId;
            IsSpawned = true;
            manager.SpawnManager.SpawnedObjects[NetworkObjectId] = this;
            foreach (var behaviour in GetComponentsInChildren<NetworkBehaviour>(true))
            {
                RpcRules.Apply(behaviour.GetType());
                behaviour.OnNetworkSpawn();
            }
        }
        /// <summary>
        /// Only the owner id changes here, with no server or spawn check and no ownership
        /// callbacks, all of which Netcode has.
        /// </summary>
        public void ChangeOwnership(ulong newOwnerClientId) => OwnerClientId = newOwnerClientId;

        public void Despawn(bool destroy = true)
        {
            if (!IsSpawned) return;
            foreach (var behaviour in GetComponentsInChildren<NetworkBehaviour>(true)) behaviour.OnNetworkDespawn();
            IsSpawned = false;
            NetworkManager.Singleton?.SpawnManager.SpawnedObjects.Remove(NetworkObjectId);
            if (destroy) Destroy(gameObject);
        }

        void OnDestroy()
        {
            if (IsSpawned) NetworkManager.Singleton?.SpawnManager.SpawnedObjects.Remove(NetworkObjectId);
            IsSpawned = false;
        }
    }

    public class NotServerException : Exception { public NotServerException(string message) : base(message) { } }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>();
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsHost => IsServer;
        public bool IsClient => NetworkManager != null && NetworkManager.IsClient;
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;
        public ulong OwnerClientId => NetworkObject != null ? NetworkObject.OwnerClientId : 0;
        public ulong NetworkObjectId => NetworkObject != null ? NetworkObject.NetworkObjectId : 0;
        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
        public virtual void OnDestroy() { }
    }

    public struct NetworkObjectReference
    {
        public ulong NetworkObjectId { get; }
        public NetworkObjectReference(NetworkObject networkObject)
        {
            if (networkObject == null || !networkObject.IsSpawned) throw new ArgumentException("NetworkObjectReference can only be created from spawned NetworkObjects.");
            NetworkObjectId = networkObject.NetworkObjectId;
        }
        public NetworkObjectReference(GameObject gameObject) : this(gameObject.GetComponent<NetworkObject>()) { }
        public static implicit operator NetworkObjectReference(NetworkObject networkObject) => new(networkObject);
        public static implicit operator NetworkObjectReference(GameObject gameObject) => new(gameObject);
        public bool TryGet(out NetworkObject networkObject, NetworkManager networkManager = null)
        {
            networkObject = null;
            var manager = networkManager ?? NetworkManager.Singleton;
            return manager != null && manager.SpawnManager.SpawnedObjects.TryGetValue(NetworkObjectId, out networkObject) && networkObject != null;
        }
    }

    public class NetworkVariable<T>
    {
        /// <summary>
        /// Any caller may set Value here and no change event exists; in Netcode only the server
        /// writes by default and writes raise OnValueChanged.
        /// </summary>
        public T Value { get; set; }
        public NetworkVariable(T value = default) { Value = value; }
    }

    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    public interface IReaderWriter
    {
        bool IsReader { get; }
        bool IsWriter { get; }
        void Value(ref ulong value);
        void Value(ref int value);
        void Value(ref float value);
        void Value(ref bool value);
    }

    /// <summary>The wire: values written one after another, then read back in the same order.</summary>
    public sealed class WireBuffer : IReaderWriter
    {
        readonly MemoryStream stream;
        readonly BinaryWriter writer;
        readonly BinaryReader reader;
        public WireBuffer() { stream = new MemoryStream(); writer = new BinaryWriter(stream); }
        public WireBuffer(byte[] bytes) { stream = new MemoryStream(bytes); reader = new BinaryReader(stream); }
        public bool IsReader => reader != null;
        public bool IsWriter => writer != null;
        public byte[] ToArray() => stream.ToArray();
        public void Value(ref ulong value) { if (IsReader) value = reader.ReadUInt64(); else writer.Write(value); }
        public void Value(ref int value) { if (IsReader) value = reader.ReadInt32(); else writer.Write(value); }
        public void Value(ref float value) { if (IsReader) value = reader.ReadSingle(); else writer.Write(value); }
        public void Value(ref bool value) { if (IsReader) value = reader.ReadBoolean(); else writer.Write(value); }
    }

    public sealed class BufferSerializer<TReaderWriter> where TReaderWriter : IReaderWriter
    {
        readonly TReaderWriter implementation;
        public BufferSerializer(TReaderWriter implementation) { this.implementation = implementation; }
        public bool IsReader => implementation.IsReader;
        public bool IsWriter => implementation.IsWriter;
        public void SerializeValue(ref ulong value) => implementation.Value(ref value);
        public void SerializeValue(ref int value) => implementation.Value(ref value);
        public void SerializeValue(ref float value) => implementation.Value(ref value);
        public void SerializeValue(ref bool value) => implementation.Value(ref value);
    }

    /// <summary>The Harmony prefixes that give RPC attributes their meaning in a one-host session.</summary>
    public static class RpcRules
    {
        static readonly Harmony harmony = new("Unity.Netcode.RpcRules");
        static readonly HashSet<Type> patched = new();

        /// <summary>Forgets which types are patched, for a new game whose Harmony patches were all removed.</summary>
        public static void Reset() => patched.Clear();

        internal static void Apply(Type type)
        {
            for (var t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
            {
                if (!patched.Add(t)) continue;
                foreach (var method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (method.IsDefined(typeof(ServerRpcAttribute)) || method.IsDefined(typeof(ClientRpcAttribute)) || method.IsDefined(typeof(RpcAttribute)))
                        harmony.Patch(method, prefix: new HarmonyMethod(typeof(RpcRules), nameof(Prefix)));
            }
        }

        static bool Prefix(NetworkBehaviour __instance, object[] __args, MethodBase __originalMethod)
        {
            var manager = NetworkManager.Singleton;
            if (manager == null || !manager.IsListening) return false;
            if (!__instance.IsSpawned)
            {
                Debug.LogError($"[Netcode] RPC {__originalMethod.Name} called on {__instance.name}, which is not spawned.");
                return false;
            }
            // SendTo.Owner, NotOwner and Me still run once on the host whoever owns the object; in
            // Netcode Owner and NotOwner follow the owning client.
            if (__originalMethod.GetCustomAttribute<RpcAttribute>() is { Target: SendTo.NotServer or SendTo.NotMe }) return false;
            if (__originalMethod.GetCustomAttribute<ServerRpcAttribute>() is { RequireOwnership: true } && !__instance.IsOwner)
            {
                Debug.LogError($"[Netcode] Only the owner can invoke a ServerRpc that requires ownership! ({__originalMethod.Name})");
                return false;
            }
            for (int i = 0; i < __args.Length; i++) __args[i] = OverTheWire(__args[i]);
            return true;
        }

        static object OverTheWire(object value)
        {
            if (value is Array array && typeof(INetworkSerializable).IsAssignableFrom(array.GetType().GetElementType()))
            {
                var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(OverTheWire(array.GetValue(i)), i);
                return copy;
            }
            if (value is not INetworkSerializable serializable) return value;
            var writer = new WireBuffer();
            serializable.NetworkSerialize(new BufferSerializer<WireBuffer>(writer));
            var read = (INetworkSerializable)Activator.CreateInstance(value.GetType());
            read.NetworkSerialize(new BufferSerializer<WireBuffer>(new WireBuffer(writer.ToArray())));
            return read;
        }
    }
}
