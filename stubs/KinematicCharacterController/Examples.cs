// Replacement for the character-controller package's example player and character, written from this project's callers; moving the character is the host's part.
using UnityEngine;

namespace KinematicCharacterController.Examples
{
    public class ExampleCharacterController : MonoBehaviour
    {
        public KinematicCharacterMotor Motor;
    }

    public class ExamplePlayer : MonoBehaviour
    {
        public ExampleCharacterController Character;

        public bool IsMenuOpen { get; private set; }

        // At play start the cursor is locked and hidden unless a menu is already open.
        private void Start() => SetMenuOpen(IsMenuOpen);

        /// <summary>An open menu frees and shows the cursor; a closed one locks and hides it.</summary>
        public void SetMenuOpen(bool open)
        {
            IsMenuOpen = open;
            Cursor.lockState = open ? CursorLockMode.None : CursorLockMode.Locked;
            Cursor.visible = open;
        }
    }
}
