/*
 * Shows short text hints in a TMP label, either one assigned in the scene or a panel built on a
 * screen-space canvas. LateUpdate hides the hint while gameplay is blocked or the cursor is free,
 * counts down its display time, shows the next tip on the hint key, shows a one-time hint when an
 * ice deposit comes within range, and can cycle tips on a timer. Tips come from the current music
 * zone if it has any, otherwise from the global list. Static fields cache the player, menus and
 * dialogues for IsGameplayBlocked, and every scene load or unload invalidates that cache.
 */
using TMPro;
using KinematicCharacterController;
using KinematicCharacterController.Examples;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[DisallowMultipleComponent]
[DefaultExecutionOrder(100)]
public class PlayerHints : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private ExamplePlayer player;
    [SerializeField] private ZoneMusicManager musicManager;
    [Tooltip("Отдельный TMP Text для советов. Не назначайте текст взаимодействия или основного диалога.")]
    [SerializeField] private TMP_Text hintText;
    [Tooltip("Если Hint Text не задан, панель совета создаётся внутри этого игрового Canvas.")]
    [SerializeField] private Canvas gameplayCanvas;
    [Tooltip("Необязательный шрифт с кириллицей. Иначе используется подходящий шрифт существующего игрового TMP.")]
    [SerializeField] private TMP_FontAsset hintFont;

    [Header("Hints")]
    [SerializeField] private KeyCode hintKey = KeyCode.H;
    [Min(0.1f)] [SerializeField] private float displayDuration = 4.5f;
    [TextArea(2, 4)]
    [SerializeField]
    private string[] globalTips =
    {
        "Удерживайте ПРОБЕЛ, затем отпустите, чтобы прыгнуть выше.",
        "Лёд можно добывать киркой с помощью ЛКМ.",
        "Для выращивания картофеля нужны семена и вода.",
        "Пустые картриджи используются в переработчике льда.",
        "Проверьте терминал корабля, чтобы узнать необходимые ресурсы.",
        "Изучите символы возле входа в инопланетную базу."
    };
    [Header("Automatic hints (optional)")]
    [SerializeField] private bool automaticHints = false;
    [Min(1f)] [SerializeField] private float automaticInterval = 150f;

    [Header("First ice deposit")]
    [Min(0.1f)] [SerializeField] private float iceDetectionRadius = 6f;
    [SerializeField] private LayerMask iceLayers = ~0;
    [TextArea(2, 4)]
    [SerializeField]
    private string iceHint = "Чтобы добыть лёд, выберите кирку в инвентаре и нажмите ЛКМ.";
    /// <summary>
    /// Buffer for the ice proximity query; colliders beyond 128 are dropped.
    /// </summary>
    private readonly Collider[] nearbyColliders = new Collider[128];

    /// <summary>
    /// The ice search runs every 0.25 s instead of every frame.
    /// </summary>
    private const float ProximityCheckInterval = 0.25f;

    private GameObject generatedPanel;
    private string[] currentTips;
    private int nextTipIndex;
    private float remainingHintSeconds;
    private float automaticElapsed;
    private float proximityElapsed;
    /// <summary>
    /// Static, so the ice hint shows at most once across all instances and scene loads until
    /// ResetSession runs.
    /// </summary>
    private static bool iceHintShownThisSession;
    private static bool commonReferencesCached;
    /// <summary>
    /// Bumped on every scene change; each instance compares it with its own
    /// resolvedReferenceVersion to decide when to look up references again.
    /// </summary>
    private static int referenceVersion;
    private static ExamplePlayer cachedPlayer;
    private static Menu[] cachedMenus;
    private static TutorialDialogue[] cachedDialogues;
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetSession()
    {
        iceHintShownThisSession = false;
        cachedPlayer = null;
        cachedMenus = null;
        cachedDialogues = null;
        commonReferencesCached = false;
        referenceVersion = 0;
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }

    private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        InvalidateReferences();
    }

    private static void OnSceneUnloaded(Scene scene)
    {
        InvalidateReferences();
    }

    private static void InvalidateReferences()
    {
        commonReferencesCached = false;
        referenceVersion++;
    }

    /// <summary>
    /// Includes inactive objects. The result stays cached until the next scene load or unload, so
    /// objects created later in the same scene are not seen until then.
    /// </summary>
    private static void CacheCommonReferences()
    {
        if (commonReferencesCached)
        {
            return;
        }

        cachedPlayer = FindFirstObjectByType<ExamplePlayer>(FindObjectsInactive.Include);
        cachedMenus = FindObjectsByType<Menu>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        cachedDialogues = FindObjectsByType<TutorialDialogue>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        commonReferencesCached = true;
    }
    /// <summary>
    /// True when time is paused, the player is inactive or has a menu open, or any active cached
    /// menu or dialogue is open; entries for destroyed objects are skipped.
    /// </summary>
    public static bool IsGameplayBlocked(ExamplePlayer player = null)
    {
        if (Time.timeScale <= 0f)
        {
            return true;
        }

        CacheCommonReferences();

        ExamplePlayer examplePlayer = player != null ? player : cachedPlayer;
        if (examplePlayer != null && (!examplePlayer.isActiveAndEnabled || examplePlayer.IsMenuOpen))
        {
            return true;
        }

        for (int i = 0; i < cachedMenus.Length; i++)
        {
            Menu menu = cachedMenus[i];
            if (menu != null && menu.gameObject.activeInHierarchy && menu.IsUIOpen)
            {
                return true;
            }
        }

        for (int i = 0; i < cachedDialogues.Length; i++)
        {
            TutorialDialogue dialogue = cachedDialogues[i];
            if (dialogue != null && dialogue.gameObject.activeInHierarchy && dialogue.IsOpen)
            {
                return true;
            }
        }

        return false;
    }

    private void Awake()
    {
        ResolveReferences();
        EnsureHintText();
        HideHint();
    }

    /// <summary>
    /// Starts at -1 so the first resolve always runs, because referenceVersion starts at 0.
    /// </summary>
    private int resolvedReferenceVersion = -1;

    private void ResolveReferences()
    {
        CacheCommonReferences();

        if (resolvedReferenceVersion == referenceVersion)
        {
            return;
        }

        // Only missing references are filled; assigned ones are kept across scene changes.
        if (player == null)
        {
            player = cachedPlayer;
        }

        if (musicManager == null)
        {
            musicManager = FindFirstObjectByType<ZoneMusicManager>();
        }

        resolvedReferenceVersion = referenceVersion;
    }

    private void LateUpdate()
    {
        ResolveReferences();

        // HideHint zeroes the timer, so a hint cut off by a menu or a free cursor does not come
        // back afterwards.
        if (IsGameplayBlocked(player) || Cursor.lockState != CursorLockMode.Locked)
        {
            HideHint();
            return;
        }

        if (remainingHintSeconds > 0f)
        {
            remainingHintSeconds = Mathf.Max(0f, remainingHintSeconds - Time.deltaTime);
            // Mathf.Max clamps the value to exactly zero, so this equality does fire.
            if (remainingHintSeconds == 0f)
            {
                HideHint();
            }
        }

        if (Input.GetKeyDown(hintKey))
        {
            ShowNextHint();
            // Returning here skips the ice and automatic checks in the frame the key is pressed.
            return;
        }

        // The search runs only while no hint is showing. The timer starts at 0, so the first check
        // happens at once.
        if (!iceHintShownThisSession && remainingHintSeconds <= 0f)
        {
            proximityElapsed -= Time.deltaTime;
            if (proximityElapsed <= 0f)
            {
                proximityElapsed = ProximityCheckInterval;
                // The flag is set only if ShowHint succeeds, so a blocked or failed attempt is
                // retried on the next check.
                if (FindNearestIceDeposit() != null
                    && ShowHint(iceHint))
                {
                    iceHintShownThisSession = true;
                    return;
                }
            }
        }

        if (!automaticHints)
        {
            automaticElapsed = 0f;
            return;
        }

        automaticElapsed += Time.deltaTime;
        // Waits at least 1 s and for the current hint to finish. ShowHint also zeroes this timer,
        // so any shown hint postpones the next automatic one.
        if (automaticElapsed >= Mathf.Max(1f, automaticInterval) && remainingHintSeconds <= 0f)
        {
            automaticElapsed = 0f;
            ShowNextHint();
        }
    }

    public void ShowNextHint()
    {
        ResolveReferences();
        if (IsGameplayBlocked(player))
        {
            return;
        }

        MusicZone zone = musicManager != null ? musicManager.CurrentZone : null;
        // Zone tips are used only when the zone has at least one non-blank tip.
        string[] tips = zone != null && HasTip(zone.Hints) ? zone.Hints : globalTips;
        if (!HasTip(tips))
        {
            return;
        }

        // This compares array references: switching to a different array restarts at its first
        // tip, while the same array continues where it left off.
        if (tips != currentTips)
        {
            currentTips = tips;
            nextTipIndex = 0;
        }

        // Skips blank entries and stops after at most one pass. For tips {"A", "", "C"} with
        // nextTipIndex 1, index 1 is blank, then index 2 shows "C" and nextTipIndex wraps to 0.
        for (int i = 0; i < tips.Length; i++)
        {
            int index = nextTipIndex % tips.Length;
            nextTipIndex = (index + 1) % tips.Length;
            if (!string.IsNullOrWhiteSpace(tips[index]))
            {
                ShowHint(tips[index]);
                return;
            }
        }
    }

    private static bool HasTip(string[] tips)
    {
        if (tips == null)
        {
            return false;
        }

        foreach (string tip in tips)
        {
            if (!string.IsNullOrWhiteSpace(tip))
            {
                return true;
            }
        }

        return false;
    }

    private IceDeposit FindNearestIceDeposit()
    {
        Vector3 origin = transform.position;
        if (player != null && player.Character != null)
        {
            KinematicCharacterMotor motor = player.Character.Motor;
            // Centres the search at the capsule's middle height along the motor's up axis, or 1 m
            // up if there is no capsule.
            origin = motor != null
                ? motor.TransientPosition + motor.CharacterUp * (motor.Capsule != null ? motor.Capsule.center.y : 1f)
                : player.Character.transform.position;
        }

        int count = Physics.OverlapSphereNonAlloc(origin, Mathf.Max(0.1f, iceDetectionRadius),
                                                  nearbyColliders, iceLayers, QueryTriggerInteraction.Collide);
        float best = float.MaxValue;
        IceDeposit result = null;

        for (int i = 0; i < count; i++)
        {
            Collider collider = nearbyColliders[i];
            if (collider == null)
            {
                continue;
            }

            IceDeposit deposit = collider.GetComponentInParent<IceDeposit>();
            if (deposit == null || !deposit.isActiveAndEnabled || deposit.IsDepleted)
            {
                continue;
            }

            // Squared distance is enough to compare candidates.
            float distance = (collider.ClosestPoint(origin) - origin).sqrMagnitude;
            if (distance < best)
            {
                best = distance;
                result = deposit;
            }
        }

        return result;
    }

    public bool ShowHint(string message)
    {
        ResolveReferences();
        // EnsureHintText may build the panel at this point, on first use.
        if (IsGameplayBlocked(player) || string.IsNullOrWhiteSpace(message) || !EnsureHintText())
        {
            return false;
        }

        hintText.text = message;
        // Removes any earlier reveal limit so the whole message is visible.
        hintText.maxVisibleCharacters = int.MaxValue;
        hintText.raycastTarget = false;

        if (generatedPanel != null)
        {
            generatedPanel.SetActive(true);
        }

        hintText.gameObject.SetActive(true);
        remainingHintSeconds = Mathf.Max(0.1f, displayDuration);
        automaticElapsed = 0f;
        return true;
    }

    /// <summary>
    /// A built panel hides its text along with itself; an assigned text has only its own object
    /// hidden.
    /// </summary>
    private void HideHint()
    {
        remainingHintSeconds = 0f;
        if (generatedPanel != null)
        {
            generatedPanel.SetActive(false);
            return;
        }

        if (hintText != null)
        {
            hintText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// An assigned text is used as is, with the font override applied. Otherwise the first active
    /// root canvas that is not world-space hosts a built panel. With no such canvas it returns
    /// false and ShowHint fails until one exists.
    /// </summary>
    private bool EnsureHintText()
    {
        if (hintText != null)
        {
            if (hintFont != null)
            {
                hintText.font = hintFont;
            }

            hintText.raycastTarget = false;
            return true;
        }

        if (gameplayCanvas == null)
        {
            Canvas[] canvases = FindObjectsByType<Canvas>(FindObjectsSortMode.None);
            foreach (Canvas candidate in canvases)
            {
                if (candidate.isActiveAndEnabled && candidate.isRootCanvas
                    && candidate.renderMode != RenderMode.WorldSpace)
                {
                    gameplayCanvas = candidate;
                    break;
                }
            }
        }

        if (gameplayCanvas == null)
        {
            return false;
        }

        TMP_FontAsset font = ResolveHintFont();

        generatedPanel = new GameObject("Player Hint", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        RectTransform panelTransform = (RectTransform)generatedPanel.transform;
        panelTransform.SetParent(gameplayCanvas.transform, false);
        // The panel spans 10% to 90% of the canvas width, with its bottom edge at 13% of the
        // height, and is 96 units tall.
        panelTransform.anchorMin = new Vector2(0.10f, 0.13f);
        panelTransform.anchorMax = new Vector2(0.90f, 0.13f);
        panelTransform.pivot = new Vector2(0.5f, 0f);
        panelTransform.anchoredPosition = Vector2.zero;
        panelTransform.sizeDelta = new Vector2(0f, 96f);

        Image panelImage = generatedPanel.GetComponent<Image>();
        panelImage.color = new Color(0.035f, 0.065f, 0.1f, 0.9f);
        panelImage.raycastTarget = false;

        GameObject textObject = new GameObject("Hint Text", typeof(RectTransform), typeof(CanvasRenderer), typeof(TextMeshProUGUI));
        RectTransform textTransform = (RectTransform)textObject.transform;
        textTransform.SetParent(panelTransform, false);
        textTransform.anchorMin = Vector2.zero;
        textTransform.anchorMax = Vector2.one;
        // Insets the text 24 units from the sides and 12 from the top and bottom of the panel.
        textTransform.offsetMin = new Vector2(24f, 12f);
        textTransform.offsetMax = new Vector2(-24f, -12f);

        hintText = textObject.GetComponent<TextMeshProUGUI>();
        if (font != null)
        {
            hintText.font = font;
        }
        hintText.fontSize = 24f;
        hintText.enableAutoSizing = true;
        hintText.fontSizeMin = 18f;
        hintText.fontSizeMax = 24f;
        hintText.alignment = TextAlignmentOptions.Center;
        hintText.color = new Color(0.9f, 0.97f, 1f, 1f);
        // Any tags in a message are shown as literal text.
        hintText.richText = false;
        hintText.raycastTarget = false;
        generatedPanel.SetActive(false);
        return true;
    }

    /// <summary>
    /// Picks the explicit font, otherwise the first TMP text under the canvas, inactive ones
    /// included, whose font has every listed character, otherwise the TMP default if it qualifies.
    /// Null keeps the component's default font.
    /// </summary>
    private TMP_FontAsset ResolveHintFont()
    {
        if (hintFont != null)
        {
            return hintFont;
        }

        TMP_Text[] texts = gameplayCanvas.GetComponentsInChildren<TMP_Text>(true);
        foreach (TMP_Text text in texts)
        {
            if (text != null && SupportsRussian(text.font))
            {
                return text.font;
            }
        }

        return SupportsRussian(TMP_Settings.defaultFontAsset) ? TMP_Settings.defaultFontAsset : null;
    }

    private static bool SupportsRussian(TMP_FontAsset font)
    {
        // Fallback fonts are searched, and missing characters may be added to dynamic fonts,
        // before a character counts as missing.
        return font != null
               && font.HasCharacters("АБВГДЕЁЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯабвгдеёжзийклмнопрстуфхцчшщъыьэюя",
                                     out _, true, true);
    }

    private void OnDisable()
    {
        HideHint();
    }

    /// <summary>
    /// The built panel is parented to the canvas, not to this object, so it must be destroyed here
    /// explicitly.
    /// </summary>
    private void OnDestroy()
    {
        if (generatedPanel != null)
        {
            Destroy(generatedPanel);
        }
    }
}
