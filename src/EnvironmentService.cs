/*
 * Swaps the arena's sprites and extra decorations to match a numbered visual theme, as a single
 * instance kept across scenes. Renderer references start as inspector assignments and can be
 * replaced by FindRenderersInScene, which reads them from GameSceneContext or otherwise looks
 * objects up by name. ApplyTheme writes into whatever those fields hold at that moment, so after a
 * scene change the references must be refreshed before a theme reaches the new scene's objects.
 * Themes come from the GameConfig list and are matched by ID.
 */
using UnityEngine;
using System.Linq;

public class EnvironmentService : MonoBehaviour
{
    public static EnvironmentService Instance { get; private set; }

    [SerializeField] private GameConfig config;

    [Header("Scene Sprite Renderers")]
    [SerializeField] private SpriteRenderer backgroundRenderer;
    [SerializeField] private SpriteRenderer floorRenderer;
    [SerializeField] private SpriteRenderer rearLeftBlockerRenderer;
    [SerializeField] private SpriteRenderer rearRightBlockerRenderer;
    [SerializeField] private SpriteRenderer frontLeftBlockerRenderer;
    [SerializeField] private SpriteRenderer frontRightBlockerRenderer;
    [SerializeField] private SpriteRenderer groundBlockerRenderer;
    [SerializeField] private SpriteRenderer groundAccentRenderer;
    [SerializeField] private GameObject lightHighlight;
    [SerializeField] private GameObject groundAccent;
    [SerializeField] private GameObject[] blockerShadows;

    private void Awake()
    {
        // Missing References Check
        if (config == null) Debug.LogWarning("The script EnvironmentService is missing a reference to config");
        // These checks only log; every later use of a field tests it for null, so a missing
        // reference just leaves that part of the scene untouched.
        if (backgroundRenderer == null) Debug.LogWarning("EnvironmentService: backgroundRenderer is missing!");
        if (floorRenderer == null) Debug.LogWarning("EnvironmentService: floorRenderer is missing!");
        if (rearLeftBlockerRenderer == null) Debug.LogWarning("EnvironmentService: rearLeftBlockerRenderer is missing!");
        if (rearRightBlockerRenderer == null) Debug.LogWarning("EnvironmentService: rearRightBlockerRenderer is missing!");
        if (frontLeftBlockerRenderer == null) Debug.LogWarning("EnvironmentService: frontLeftBlockerRenderer is missing!");
        if (frontRightBlockerRenderer == null) Debug.LogWarning("EnvironmentService: frontRightBlockerRenderer is missing!");
        if (groundBlockerRenderer == null) Debug.LogWarning("EnvironmentService: groundBlockerRenderer is missing!");
        if (groundAccentRenderer == null) Debug.LogWarning("EnvironmentService: groundAccentRenderer is missing!");
        if (lightHighlight == null) Debug.LogWarning("EnvironmentService: lightHighlight is missing!");
        if (groundAccent == null) Debug.LogWarning("EnvironmentService: groundAccent is missing!");
        if (blockerShadows == null || blockerShadows.Length == 0) Debug.LogWarning("EnvironmentService: blockerShadows array is empty or null!");

        // Detaching from the parent lets DontDestroyOnLoad act, since it applies only to root
        // objects; a later copy destroys itself.
        if (Instance == null)
        {
            Instance = this;
            transform.SetParent(null);
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Only logs; it sets nothing up.
    /// </summary>
    public void Initialize()
    {
        Debug.Log("EnvironmentService Initialized.");
    }

    public void ApplyTheme(int visualID)
    {
        if (config == null)
        {
            Debug.LogError("EnvironmentService: GameConfig is NOT assigned in the Inspector! Please check the EnvironmentService component.");
            return;
        }

        if (config.themes == null || config.themes.Count == 0)
        {
            Debug.LogError("EnvironmentService: Themes list in " + config.name + " is null or empty!");
            return;
        }

        // List.Find returns the first theme whose ID matches, so with duplicate IDs the later ones
        // are never used. Null entries are skipped rather than dereferenced.
        EnvironmentTheme theme = config.themes.Find(t => t != null && t.themeID == visualID);
        
        if (theme == null)
        {
            // Lists every entry for the log, with null slots shown as NULL; themes 1 and 2
            // followed by an empty slot give "1, 2, NULL".
            string availableIds = string.Join(", ", config.themes.Select(t => t != null ? t.themeID.ToString() : "NULL"));
            Debug.LogWarning($"EnvironmentService: Theme with ID '{visualID}' not found in GameConfig '{config.name}'. Available Theme IDs: [{availableIds}]");
            return;
        }

        Debug.Log($"EnvironmentService: Applying theme '{visualID}' (Theme Asset: {theme.name})");

        // Apply sprites
        if (backgroundRenderer != null) backgroundRenderer.sprite = theme.background;
        // An empty sprite in the theme is still assigned, which clears whatever that renderer
        // showed before.
        if (floorRenderer != null) floorRenderer.sprite = theme.floor;
        if (rearLeftBlockerRenderer != null) rearLeftBlockerRenderer.sprite = theme.rearLeftBlocker;
        if (rearRightBlockerRenderer != null) rearRightBlockerRenderer.sprite = theme.rearRightBlocker;
        if (frontLeftBlockerRenderer != null) frontLeftBlockerRenderer.sprite = theme.frontLeftBlocker;
        if (frontRightBlockerRenderer != null) frontRightBlockerRenderer.sprite = theme.frontRightBlocker;
        if (groundBlockerRenderer != null) groundBlockerRenderer.sprite = theme.groundBlocker;
        if (groundAccentRenderer != null) groundAccentRenderer.sprite = theme.groundAccent;

        // Toggle visibility
        if (lightHighlight != null) lightHighlight.SetActive(theme.showLightHighlight);
        if (groundAccent != null) groundAccent.SetActive(theme.showGroundAccent);
        
        // Every shadow follows the single showBlockerShadows flag, and null slots in the array are
        // skipped.
        if (blockerShadows != null)
        {
            foreach (var shadow in blockerShadows)
            {
                if (shadow != null) shadow.SetActive(theme.showBlockerShadows);
            }
        }
    }

    public void FindRenderersInScene()
    {
        if (GameSceneContext.Instance != null)
        {
            backgroundRenderer = GameSceneContext.Instance.backgroundRenderer;
            floorRenderer = GameSceneContext.Instance.floorRenderer;
            rearLeftBlockerRenderer = GameSceneContext.Instance.rearLeftBlockerRenderer;
            rearRightBlockerRenderer = GameSceneContext.Instance.rearRightBlockerRenderer;
            frontLeftBlockerRenderer = GameSceneContext.Instance.frontLeftBlockerRenderer;
            frontRightBlockerRenderer = GameSceneContext.Instance.frontRightBlockerRenderer;
            groundBlockerRenderer = GameSceneContext.Instance.groundBlockerRenderer;
            groundAccentRenderer = GameSceneContext.Instance.groundAccentRenderer;
            lightHighlight = GameSceneContext.Instance.lightHighlight;
            groundAccent = GameSceneContext.Instance.groundAccent;
            blockerShadows = GameSceneContext.Instance.blockerShadows;

            Debug.Log("EnvironmentService: Found renderers via GameSceneContext.");
            // The context counts as found only if it supplied a background renderer. If that is
            // null, every field is looked up again by name, overwriting the other references just
            // read from the context.
            if (backgroundRenderer != null) return; // Success
        }

        // Fallback to name search if context missing (e.g. legacy scene/testing)
        Debug.LogWarning("EnvironmentService: GameSceneContext missing or empty. Falling back to search by name.");
        // GameObject.Find returns only active objects, so a decoration that is currently inactive
        // is not found here and its field becomes null.
        backgroundRenderer = GameObject.Find("Background")?.GetComponent<SpriteRenderer>();
        floorRenderer = GameObject.Find("Floor")?.GetComponent<SpriteRenderer>();
        rearLeftBlockerRenderer = GameObject.Find("RearLeftBlocker")?.GetComponent<SpriteRenderer>();
        rearRightBlockerRenderer = GameObject.Find("RearRightBlocker")?.GetComponent<SpriteRenderer>();
        frontLeftBlockerRenderer = GameObject.Find("FrontLeftBlocker")?.GetComponent<SpriteRenderer>();
        frontRightBlockerRenderer = GameObject.Find("FrontRightBlocker")?.GetComponent<SpriteRenderer>();
        groundBlockerRenderer = GameObject.Find("GroundBlocker")?.GetComponent<SpriteRenderer>();
        // The GroundAccent object is used twice: its SpriteRenderer receives the accent sprite,
        // and the object itself takes the visibility toggle.
        groundAccentRenderer = GameObject.Find("GroundAccent")?.GetComponent<SpriteRenderer>();
        
        lightHighlight = GameObject.Find("LightHighlight");
        groundAccent = GameObject.Find("GroundAccent");
        
        var shadowsParent = GameObject.Find("BlockerShadows");
        // Without a BlockerShadows parent, the shadow array keeps whatever it held before, from
        // the context or the inspector.
        if (shadowsParent != null)
        {
            // Rebuilt from the parent's direct children in order; grandchildren are not included.
            blockerShadows = new GameObject[shadowsParent.transform.childCount];
            for (int i = 0; i < shadowsParent.transform.childCount; i++)
            {
                blockerShadows[i] = shadowsParent.transform.GetChild(i).gameObject;
            }
        }
    }
}
