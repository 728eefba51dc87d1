// Stand-in for Unity's Netcode for GameObjects package (Unity.Netcode): NetworkObject,
// NetworkBehaviour, NetworkVariable and the RPC attributes, written from the calls in src/.
// Objects are spawned and owned within this process only; no state is replicated to other processes.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Unity.Netcode
{
    /// <summary>
    /// Marks an object as networked. Only a server spawns and despawns; spawning gives the object an
    /// id (counting from 1), an owner and OnNetworkSpawn on its NetworkBehaviours.
    /// </summary>
    public sealed class NetworkObject : MonoBehaviour
    {
        internal bool m_SceneObject;

        public ulong NetworkObjectId { get; internal set; }
        public ulong OwnerClientId { get; internal set; }
        public bool IsSpawned { get; internal set; }
        public bool IsPlayerObject { get; internal set; }

        public NetworkManager NetworkManager => NetworkManager.Singleton;

        /// <summary>
        /// An object that is not spawned is not owned, as in Netcode.
        /// </summary>
        public bool IsOwner => IsSpawned && NetworkManager != null && OwnerClientId == NetworkManager.LocalClientId;

        public bool IsLocalPlayer => IsPlayerObject && IsOwner;

        public void Spawn(bool destroyWithScene = false)
        {
            if (NetworkManager == null || !NetworkManager.IsServer)
            {
                Debug.LogError("[Netcode] Only server can spawn NetworkObjects");
                return;
            }
            NetworkManager.SpawnLocally(this, NetworkManager.ServerClientId, false, false);
        }

        public void Despawn(bool destroy = true)
        {
            if (NetworkManager == null || !NetworkManager.IsServer)
            {
                Debug.LogError("[Netcode] Only server can despawn objects");
                return;
            }
            if (!IsSpawned)
            {
                Debug.LogError($"[Netcode] {name} is not spawned");
                return;
            }
            NetworkManager.DespawnLocally(this, destroy);
        }
    }

    /// <summary>
    /// Base of the networked scripts. Roles come from the NetworkManager, ownership from the object's
    /// NetworkObject.
    /// </summary>
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        private static readonly Dictionary<Type, List<FieldInfo>> s_VariableFields = new Dictionary<Type, List<FieldInfo>>();

        public NetworkManager NetworkManager => NetworkManager.Singleton;

        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>();

        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsClient => NetworkManager != null && NetworkManager.IsClient;
        public bool IsHost => NetworkManager != null && NetworkManager.IsHost;

        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
        public bool IsLocalPlayer => NetworkObject != null && NetworkObject.IsLocalPlayer;
        public ulong OwnerClientId => NetworkObject != null ? NetworkObject.OwnerClientId : 0;
        public ulong NetworkObjectId => NetworkObject != null ? NetworkObject.NetworkObjectId : 0;

        public virtual void OnNetworkSpawn()
        {
        }

        public virtual void OnNetworkDespawn()
        {
        }

        /// <summary>
        /// Points this script's NetworkVariables at it, so their write permissions can be checked.
        /// </summary>
        internal void BindVariables()
        {
            Type type = GetType();
            if (!s_VariableFields.TryGetValue(type, out List<FieldInfo> fields))
            {
                fields = new List<FieldInfo>();
                for (Type current = type; current != typeof(NetworkBehaviour); current = current.BaseType)
                {
                    foreach (FieldInfo field in current.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (typeof(NetworkVariableBase).IsAssignableFrom(field.FieldType))
                        {
                            fields.Add(field);
                        }
                    }
                }
                s_VariableFields[type] = fields;
            }
            foreach (FieldInfo field in fields)
            {
                if (field.GetValue(this) is NetworkVariableBase variable)
                {
                    variable.m_Behaviour = this;
                }
            }
        }
    }

    public enum NetworkVariableReadPermission
    {
        Everyone,
        Owner
    }

    public enum NetworkVariableWritePermission
    {
        Server,
        Owner
    }

    /// <summary>
    /// What every NetworkVariable shares: its permissions and the script it belongs to once spawned.
    /// </summary>
    public abstract class NetworkVariableBase
    {
        internal NetworkBehaviour m_Behaviour;

        protected NetworkVariableBase(NetworkVariableReadPermission readPerm, NetworkVariableWritePermission writePerm)
        {
            ReadPerm = readPerm;
            WritePerm = writePerm;
        }

        public NetworkVariableReadPermission ReadPerm { get; }
        public NetworkVariableWritePermission WritePerm { get; }

        /// <summary>
        /// Before its object is spawned anyone may write; after, the server or the owner as the
        /// write permission says.
        /// </summary>
        protected bool CanWrite()
        {
            if (m_Behaviour == null || !m_Behaviour.IsSpawned)
            {
                return true;
            }
            return WritePerm == NetworkVariableWritePermission.Server ? m_Behaviour.IsServer : m_Behaviour.IsOwner;
        }
    }

    /// <summary>
    /// A value with change notification. OnValueChanged(previous, current) fires when the value
    /// changes; a write the permission refuses is logged and dropped.
    /// </summary>
    public class NetworkVariable<T> : NetworkVariableBase
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);

        public OnValueChangedDelegate OnValueChanged;

        private T m_Value;

        public NetworkVariable(T value = default,
            NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
            : base(readPerm, writePerm)
        {
            m_Value = value;
        }

        public T Value
        {
            get => m_Value;
            set
            {
                if (!CanWrite())
                {
                    Debug.LogError($"[Netcode] Client is not allowed to write to this NetworkVariable ({WritePerm} write permission) on {m_Behaviour.name}");
                    return;
                }
                if (EqualityComparer<T>.Default.Equals(m_Value, value))
                {
                    return;
                }
                T previous = m_Value;
                m_Value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    /// <summary>
    /// Marks a method the client asks the server to run. Within a process it is a plain call.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ServerRpcAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a method the server asks every client to run. Within a process it is a plain call.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ClientRpcAttribute : Attribute
    {
    }
}
