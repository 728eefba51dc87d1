// Stand-in for Unity's Netcode for GameObjects package (Unity.Netcode.Components): NetworkTransform,
// written from the calls in src/. Nothing is sent to other processes.
using UnityEngine;

namespace Unity.Netcode.Components
{
    /// <summary>
    /// Synchronises a transform. Server-authoritative, as Netcode's default: the server may commit
    /// the transform, and so may the owner.
    /// </summary>
    public class NetworkTransform : NetworkBehaviour
    {
        public bool SyncPositionX = true;

        public bool CanCommitToTransform => IsOwner || IsServer;

        public void Teleport(Vector3 newPosition, Quaternion newRotation, Vector3 newScale)
        {
            transform.position = newPosition;
            transform.rotation = newRotation;
            transform.localScale = newScale;
        }
    }
}
