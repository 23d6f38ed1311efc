using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.Collections;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Singleton manager for handling whole-screen visual effects like fading.
/// Uses a prefabricated FadePanel (with FadePanelController) and triggers fades via that controller.
/// </summary>
public class WholeScreenEffectsManager : MonoBehaviour
{
    public static WholeScreenEffectsManager Instance { get; private set; }

    [SerializeField] private GameObject fadingComponentPrefab;

    // Runtime reference to the instantiated FadePanel components
    private Image currentFadePanel;
    private Animator currentFadeAnimator;
    private FadePanelController currentFadePanelController;
    private Action currentOnCompleteCallback;

    [SerializeField] private float confettiRainDelay = 1f;

    private Volume _sceneVolume;
    private ChromaticAberration _chromaticAberration;
    [SerializeField] private float chromaticAberrationPulseDuration = 0.5f;
    [SerializeField] private float maxChromaticAberrationIntensity = 0.5f;

    /// <summary>
    /// Initializes the singleton instance and ensures persistence across scene loads.
    /// </summary>
    private void Awake()
    {
        // The first instance survives scene loads and owns the sceneLoaded hook; later copies
        // destroy themselves, so only one subscription exists.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            SceneManager.sceneLoaded += OnSceneLoaded;

            // Load the FadingComponent prefab from Resources folder if not assigned
            if (fadingComponentPrefab == null)
            {
                fadingComponentPrefab = Resources.Load<GameObject>("Prefabs/UIElements/FadingComponent");
                if (fadingComponentPrefab == null)
                {
                    Debug.LogError("FadingComponent prefab not found in Resources/Prefabs/UIElements/FadingComponent!");
                    return;
                }
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Each scene gets a freshly instantiated fade panel and a fresh Volume lookup, since
    /// references into the previous scene no longer apply.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        FindVolumeAndEffects();

        // Cleanup old fade panel instance since we are entering a new scene
        if (currentFadePanel != null)
        {
            // The old panel belongs to the previous scene's hierarchy; clearing all three
            // references makes EnsureFadePanelExists create a new one.
            Destroy(currentFadePanel.gameObject);
            currentFadePanel = null;
            currentFadeAnimator = null;
            currentFadePanelController = null;
        }

        EnsureFadePanelExists();
        // Each scene load starts with a fade in.
        FadeToClear(); // Fade in on scene load
    }

    /// <summary>
    /// Ensures that the FadePanel is instantiated in the current scene under FadeContainer or fallback to Canvas.
    /// </summary>
    private void EnsureFadePanelExists()
    {
        // Presence is judged only by the controller; if the prefab lacks one, a new panel is
        // instantiated on every call.
        if (currentFadePanelController != null) return;

        if (fadingComponentPrefab == null)
        {
            fadingComponentPrefab = Resources.Load<GameObject>("Prefabs/UIElements/FadingComponent");
            if (fadingComponentPrefab == null)
            {
                Debug.LogError("FadingComponent prefab not found in Resources/Prefabs/UIElements/FadingComponent!");
                return;
            }
        }

        // Find FadeContainer in the current scene
        GameObject fadeContainerObj = GameObject.Find("FadeContainer");
        Transform parentTransform = null;

        if (fadeContainerObj != null)
        {
            parentTransform = fadeContainerObj.transform;
        }
        else
        {
            // Fallback to any active Canvas
            Canvas fallbackCanvas = FindAnyObjectByType<Canvas>();
            if (fallbackCanvas != null)
            {
                parentTransform = fallbackCanvas.transform;
            }
        }

        if (parentTransform == null)
        {
            Debug.LogWarning("No valid parent (FadeContainer or Canvas) found in scene. Fade functionality might not work.");
            return;
        }

        // Instantiate a new FadePanel instance in the container
        GameObject instanceObj = Instantiate(fadingComponentPrefab, parentTransform);
        instanceObj.name = "FadingComponent_Instance";
        // Being the last sibling makes it draw above the other children of its parent.
        instanceObj.transform.SetAsLastSibling(); // Ensure it renders on top

        currentFadePanelController = instanceObj.GetComponent<FadePanelController>();
        if (currentFadePanelController == null)
        {
            Debug.LogError("Instantiated FadingComponent does not have a FadePanelController component!");
            return;
        }

        currentFadePanel = instanceObj.GetComponent<Image>();
        currentFadeAnimator = instanceObj.GetComponent<Animator>();
    }

    private void FindVolumeAndEffects()
    {
        _sceneVolume = FindAnyObjectByType<Volume>();
        if (_sceneVolume != null && _sceneVolume.profile != null)
        {
            if (!_sceneVolume.profile.TryGet(out _chromaticAberration))
            {
                Debug.LogWarning("WholeScreenEffectsManager: Volume found but Chromatic Aberration effect is missing.");
            }
        }
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    /// <summary>
    /// Fades the screen back to clear (visible).
    /// </summary>
    /// <param name="onComplete">Optional callback invoked when fade completes.</param>
    public void FadeToClear(Action onComplete = null)
    {
        EnsureFadePanelExists();

        if (currentFadePanelController == null)
        {
            Debug.LogError("FadePanelController is null. Cannot perform FadeToClear.");
            // The callback still runs when fading is unavailable, so callers that chain scene
            // loads on completion do not stall.
            onComplete?.Invoke();
            return;
        }

        currentFadePanelController.FadeToClear(onComplete);
    }

    /// <summary>
    /// Fades the screen to black.
    /// </summary>
    /// <param name="onComplete">Optional callback invoked when fade completes.</param>
    public void FadeToBlack(Action onComplete = null)
    {
        EnsureFadePanelExists();

        if (currentFadePanelController == null)
        {
            Debug.LogError("FadePanelController is null. Cannot perform FadeToBlack.");
            onComplete?.Invoke();
            return;
        }

        currentFadePanelController.FadeToBlack(onComplete);
    }

    /// <summary>
    /// Alias for FadeToClear.
    /// </summary>
    /// <param name="onComplete">Optional callback invoked when fade completes.</param>
    public void FadeIn(Action onComplete = null)
    {
        FadeToClear(onComplete);
    }

    /// <summary>
    /// Alias for FadeToBlack.
    /// </summary>
    /// <param name="onComplete">Optional callback invoked when fade completes.</param>
    public void FadeOut(Action onComplete = null)
    {
        FadeToBlack(onComplete);
    }

    /// <summary>
    /// Called via Animation Event at the end of fade clips.
    /// Executes the pending callback action and resets it to prevent double invocation.
    /// </summary>
    public void OnFadeAnimationComplete()
    {
        currentOnCompleteCallback?.Invoke();
        currentOnCompleteCallback = null;
    }

    /// <summary>
    /// Plays tagged confetti explosion particles, then confetti rain particles after a delay.
    /// </summary>
    public void PlayConfettiSequence()
    {
        StartCoroutine(PlayConfettiRoutine());
    }

    /// <summary>
    /// The burst plays immediately and the rain follows after confettiRainDelay seconds; only
    /// tagged objects with a ParticleSystem play.
    /// </summary>
    private IEnumerator PlayConfettiRoutine()
    {
        // Play initial confetti burst
        var burstGOs = GameObject.FindGameObjectsWithTag("Confetti_Explosion");
        foreach (var go in burstGOs)
        {
            var ps = go.GetComponent<ParticleSystem>();
            if (ps != null)
            {
                ps.Play();
            }
        }

        yield return new WaitForSeconds(confettiRainDelay);

        // Play rain/shower confetti
        var rainGOs = GameObject.FindGameObjectsWithTag("Confetti_Rain");
        foreach (var go in rainGOs)
        {
            var ps = go.GetComponent<ParticleSystem>();
            if (ps != null)
            {
                ps.Play();
            }
        }
    }

    /// <summary>
    /// Triggers a short pulse of URP chromatic aberration in the active volume.
    /// </summary>
    public void PulseChromaticAberration()
    {
        // The effect reference is looked up again lazily in case the Volume was not found when the
        // scene loaded.
        if (_chromaticAberration == null)
        {
            FindVolumeAndEffects();
        }

        if (_chromaticAberration != null)
        {
            StartCoroutine(ChromaticAberrationRoutine());
        }
    }

    /// <summary>
    /// Pulses intensity along half a sine wave: with the default 0.5 s duration and 0.5 maximum, t
    /// = 0.5 at 0.25 s gives the peak of 0.5.
    /// </summary>
    private IEnumerator ChromaticAberrationRoutine()
    {
        float elapsed = 0f;
        while (elapsed < chromaticAberrationPulseDuration)
        {
            float t = elapsed / chromaticAberrationPulseDuration;
            // Sine curve: 0 -> Max -> 0
            float intensity = Mathf.Sin(t * Mathf.PI) * maxChromaticAberrationIntensity;
            _chromaticAberration.intensity.value = intensity;

            elapsed += Time.deltaTime;
            yield return null;
        }
        // Frame steps rarely land exactly on the end, so intensity is reset to zero at the end.
        _chromaticAberration.intensity.value = 0f;
    }
}
