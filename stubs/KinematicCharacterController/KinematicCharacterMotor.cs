// Replacement for the character-controller package's motor, written from this project's callers: reports where the character stands.
using UnityEngine;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        /// <summary>Where the character stands.</summary>
        public Vector3 TransientPosition => transform.position;
        public Vector3 CharacterUp => transform.up;
        public CapsuleCollider Capsule => GetComponent<CapsuleCollider>();
    }
}
