/*
 * Runs a rocket repair terminal: the player interacts to open a panel, hands over the required
 * items from their inventory, and launches once every requirement is met. Interact stores the
 * player's inventory and a spot for particles. OpenTerminal then shows the panel, tells the player
 * controller a menu is open and disables the listed controls, saving their states for
 * CloseTerminal to restore. The green button either transfers resources or, once IsReady,
 * launches, which plays an animation and loads the menu scene after a real-time delay.
 */
using KinematicCharacterController.Examples;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class RocketRepair : MonoBehaviour, IInteractable
{
    /// <summary>
    /// One part of the repair: the item type and count it needs, how many have been handed over,
    /// and the model and UI elements that show its progress.
    /// </summary>
    [System.Serializable]
    private class Requirement
    {
        [Header("Resource")]
        public ItemData item;
        [Min(1)] public int requiredAmount = 1;
        /// <summary>
        /// Only TransferResources changes this, by adding to it.
        /// </summary>
        [Min(0)] public int deliveredAmount;

        [Header("Installed model")]
        public GameObject installedVisual;

        [Header("UI")]
        public Image iconImage;
        public TMP_Text counterText;
    }

    [Header("Player")]
    [SerializeField] private ExamplePlayer playerController;

    [Header("Repair requirements")]
    [SerializeField] private System.Collections.Generic.List<Requirement> requirements = new System.Collections.Generic.List<Requirement>();

    [Header("Terminal UI")]
    [SerializeField] private GameObject terminalPanel;
    [SerializeField] private Image totalProgressFill;
    [SerializeField] private TMP_Text totalProgressText;

    [Header("Buttons")]
    [SerializeField] private Button greenButton;
    [SerializeField] private Button redButton;
    [SerializeField] private TMP_Text greenButtonText;

    [Header("Rocket launch")]
    [SerializeField] private Animator rocketAnimator;
    [SerializeField] private string launchTrigger = "Launch";

    [Header("Ending")]
    [SerializeField] private string menuSceneName = "Menu";
    [Min(0f)] [SerializeField] private float returnToMenuDelay = 5f;

    [Header("Particles")]
    [SerializeField] private Transform particlePoint;
    [SerializeField, Min(0.1f)] private float particleScale = 1f;

    [Header("Disable while terminal is open")]
    [SerializeField] private MonoBehaviour[] controlsToDisable;

    /// <summary>
    /// Set from the interacting player while the terminal is open and cleared in CloseTerminal.
    /// TransferResources does nothing while it is null.
    /// </summary>
    private PlayerInventory playerInventory;
    /// <summary>
    /// Spot and direction for the transfer sparks when no particlePoint is assigned.
    /// CacheParticlePosition fills them in.
    /// </summary>
    private Vector3 particleUp = Vector3.up;
    private Vector3 particlePosition;
    private bool isOpen;
    private bool launched;
    private CursorLockMode previousCursorLock;
    private bool previousCursorVisible;
    /// <summary>
    /// The enabled flags of controlsToDisable at the moment the terminal opened, in the same order.
    /// Closing restores these flags instead of simply enabling every control.
    /// </summary>
    private bool[] previousControlStates;

    public string InteractionPrompt => launched ? "Корабль запущен" : "Осмотреть корабль";

    /// <summary>
    /// False when there are no requirements, and false while any requirement lacks an item or is
    /// short of its amount, so an empty list can never launch.
    /// </summary>
    private bool IsReady
    {
        get
        {
            if (requirements.Count == 0) return false;
            foreach (var requirement in requirements)
            {
                if (requirement.item == null || requirement.deliveredAmount < requirement.requiredAmount)
                    return false;
            }
            return true;
        }
    }

    private void Awake()
    {
        if (greenButton != null)
            greenButton.onClick.AddListener(OnGreenButton);

        if (redButton != null)
            redButton.onClick.AddListener(CloseTerminal);
    }

    private void Start()
    {
        if (terminalPanel != null)
            terminalPanel.SetActive(false);

        RefreshVisuals();
        RefreshUI();
    }

    private void Update()
    {
        if (isOpen && Input.GetKeyDown(KeyCode.Escape))
            CloseTerminal();
    }

    public void Interact(PlayerInteractor player)
    {
        if (launched || isOpen || player == null) return;

        if (terminalPanel == null)
        {
            Debug.LogWarning("RocketRepair: Terminal Panel не назначен.", this);
            return;
        }

        // The inventory is taken from whoever interacts, so each opening draws from that player's
        // items.
        playerInventory = player.Inventory;
        CacheParticlePosition(player);
        OpenTerminal();
    }

    /// <summary>
    /// Places the sparks just outside this object's collider bounds, on the side facing a point one
    /// unit above the player along the player's up axis.
    /// </summary>
    private void CacheParticlePosition(PlayerInteractor player)
    {
        particleUp = player.transform.up;
        // This default stays in place when no collider is found on this object or its children.
        particlePosition = transform.position + particleUp;

        var surfaceCollider = GetComponent<Collider>();
        if (surfaceCollider == null) surfaceCollider = GetComponentInChildren<Collider>();
        if (surfaceCollider == null) return;

        var bounds = surfaceCollider.bounds;
        var origin = player.transform.position + particleUp;
        var closestPoint = bounds.ClosestPoint(origin);
        // When the origin is outside the bounds the offset is non-zero, and the sparks sit 0.1
        // past the nearest surface point, toward the player.
        var outward = origin - closestPoint;
        // When the origin is inside the bounds, ClosestPoint returns the origin itself and the
        // offset is zero. The half-size along up is then found from the absolute up components.
        // For example, up (0,1,0) with extents (2,3,2) gives 3, so the sparks go 3.1 above the
        // centre.
        var extentAlongNormal = Vector3.Dot(new Vector3(
            Mathf.Abs(particleUp.x),
            Mathf.Abs(particleUp.y),
            Mathf.Abs(particleUp.z)), bounds.extents);
        particlePosition = outward.sqrMagnitude > 0.001f
            ? closestPoint + outward.normalized * 0.1f
            : bounds.center + particleUp * (extentAlongNormal + 0.1f);
    }

    private void OpenTerminal()
    {
        isOpen = true;
        previousCursorLock = Cursor.lockState;
        previousCursorVisible = Cursor.visible;
        terminalPanel.SetActive(true);

        if (playerController != null)
            playerController.SetMenuOpen(true);

        if (controlsToDisable != null)
        {
            previousControlStates = new bool[controlsToDisable.Length];
            for (var i = 0; i < controlsToDisable.Length; i++)
            {
                var control = controlsToDisable[i];
                if (control == null) continue;
                previousControlStates[i] = control.enabled;
                // This component is kept enabled so its Update can still catch Escape. The current
                // inventory is left in whatever state it had.
                if (control != this && control != playerInventory)
                    control.enabled = false;
            }
        }

        RefreshUI();
    }

    public void CloseTerminal()
    {
        // Returns early when already closed, because Escape, the red button, LaunchRocket and
        // OnDisable can all reach this method.
        if (!isOpen) return;
        isOpen = false;

        if (terminalPanel != null)
            terminalPanel.SetActive(false);

        if (controlsToDisable != null && previousControlStates != null)
        {
            for (var i = 0; i < controlsToDisable.Length; i++)
            {
                var control = controlsToDisable[i];
                if (control != null && control != this && control != playerInventory)
                    control.enabled = previousControlStates[i];
            }
        }

        if (playerController != null)
            playerController.SetMenuOpen(false);

        // After closing, a transfer needs a fresh Interact to supply an inventory.
        playerInventory = null;
    }

    private void OnGreenButton()
    {
        if (!isOpen || launched) return;

        // The same button hands over items until everything is delivered and launches afterwards.
        // RefreshUI switches its label to match.
        if (IsReady)
            LaunchRocket();
        else
            TransferResources();
    }

    private void TransferResources()
    {
        if (playerInventory == null) return;
        var transferred = false;

        foreach (var requirement in requirements)
        {
            if (requirement.item == null) continue;

            // Only the shortfall is taken. With 5 required, 2 delivered and 7 in the inventory, 3
            // are consumed and 4 stay with the player.
            var missing = requirement.requiredAmount - requirement.deliveredAmount;
            if (missing <= 0) continue;

            var available = playerInventory.CountItem(requirement.item);
            var amount = Mathf.Min(missing, available);
            if (amount <= 0) continue;

            // Delivered counts grow only when the inventory actually removed the items.
            if (playerInventory.TryConsume(requirement.item, amount))
            {
                requirement.deliveredAmount += amount;
                transferred = true;
            }
        }

        // Sparks play once per click when anything moved, at particlePoint if it is assigned and
        // otherwise at the cached spot.
        if (transferred)
            InteractionParticles.Play(InteractionParticleEffect.Sparks,
                particlePoint != null ? particlePoint.position : particlePosition,
                particlePoint != null ? particlePoint.up : particleUp,
                particleScale);

        RefreshVisuals();
        RefreshUI();
    }

    private void LaunchRocket()
    {
        if (!IsReady || launched) return;
        // launched is set before the panel closes, so Interact refuses to reopen the terminal
        // during the launch sequence.
        launched = true;
        CloseTerminal();
        StartCoroutine(LaunchSequence());
    }

    private System.Collections.IEnumerator LaunchSequence()
    {
        if (rocketAnimator != null && !string.IsNullOrEmpty(launchTrigger))
            rocketAnimator.SetTrigger(launchTrigger);

        // A real-time wait still finishes when Time.timeScale is zero, and the time scale is reset
        // to 1 before the menu loads.
        yield return new WaitForSecondsRealtime(returnToMenuDelay);
        Time.timeScale = 1f;
        SceneManager.LoadScene(menuSceneName);
    }

    private void RefreshVisuals()
    {
        foreach (var requirement in requirements)
        {
            if (requirement.installedVisual == null) continue;

            var installed = requirement.deliveredAmount >= requirement.requiredAmount;
            requirement.installedVisual.SetActive(installed);
        }
    }

    private void RefreshUI()
    {
        float total = 0f;
        foreach (var requirement in requirements)
        {
            // A requiredAmount below 1 is treated as 1, so the division below never divides by
            // zero. delivered is clamped to 0..required, so an overfilled part counts at most as
            // complete.
            var required = Mathf.Max(1, requirement.requiredAmount);
            var delivered = Mathf.Clamp(requirement.deliveredAmount, 0, required);

            if (requirement.counterText != null)
                requirement.counterText.text = $"{delivered}/{required}";

            if (requirement.iconImage != null && requirement.item != null)
                requirement.iconImage.sprite = requirement.item.icon;

            total += (float)delivered / required;
        }

        // Overall progress is the mean of the per-requirement fractions, not of item counts. For
        // example, 3/6 and 1/1 give (0.5 + 1) / 2 = 75%.
        var fill = requirements.Count > 0 ? total / requirements.Count : 0f;

        if (totalProgressFill != null)
            totalProgressFill.fillAmount = fill;

        if (totalProgressText != null)
            totalProgressText.text = $"{Mathf.RoundToInt(fill * 100f)}%";

        if (greenButtonText != null)
            greenButtonText.text = IsReady ? "ЗАПУСК" : "ПЕРЕДАТЬ";

        if (greenButton != null)
            greenButton.interactable = !launched;
    }

    private void OnDisable()
    {
        // Closing here restores the disabled controls and the player's menu state when this object
        // is turned off with the panel open.
        if (isOpen) CloseTerminal();
    }

    private void OnDestroy()
    {
        if (greenButton != null)
            greenButton.onClick.RemoveListener(OnGreenButton);

        if (redButton != null)
            redButton.onClick.RemoveListener(CloseTerminal);
    }
}
