using System.Collections;
using UnityEngine;

/// <summary>
/// Manages ZIP-transition fade with completion callbacks.
/// Place on a full-screen Panel with CanvasGroup (alpha=0 at start).
/// 
/// ZIP TRANSITION FLOW:
/// 1. Old screen (e.g. Settings) is active, fully visible.
/// 2. FadeToBlack → covers old screen while new screen (e.g. Shop) loads behind.
/// 3. FadeToClear → reveals the fully set up new screen, panel becomes invisible.
/// </summary>
public class FadePanelController : MonoBehaviour
{
    public System.Action currentOnComplete;
    
    [SerializeField] private float fadeDuration = 0.5f;
    [SerializeField] private CanvasGroup canvasGroup;

    private Coroutine _fadeCoroutine;

    /// <summary>
    /// Fade from black to clear (0% opacity).
    /// Use this AFTER a new UI screen is fully set up to reveal it seamlessly.
    /// </summary>
    /// <param name="onComplete">Callback when fade completes - use to re-enable input or further logic.</param>
    public void FadeToClear(System.Action onComplete = null)
    {
        StartFade(1f, 0f, onComplete);
    }

    /// <summary>
    /// Fade from clear to black (100% opacity).
    /// Use this to cover a screen BEFORE loading content behind it.
    /// </summary>
    /// <param name="onComplete">Callback when fade completes - use to load content.</param>
    public void FadeToBlack(System.Action onComplete = null)
    {
        StartFade(0f, 1f, onComplete);
    }

    private void StartFade(float startAlpha, float endAlpha, System.Action onComplete)
    {
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
            
            // Auto-create CanvasGroup if missing (failsafe)
            if (canvasGroup == null)
            {
                canvasGroup = gameObject.AddComponent<CanvasGroup>();
            }
        }

        // Starting a new fade cancels the running one, and that fade's callback is then never
        // called.
        if (_fadeCoroutine != null)
            StopCoroutine(_fadeCoroutine);

        // CRITICAL: Ensure panel is active before starting coroutine!
        // Inactive GameObjects CANNOT run coroutines.
        gameObject.SetActive(true);
        
        // Set immediate alpha then animate
        canvasGroup.alpha = startAlpha;
        
        _fadeCoroutine = StartCoroutine(FadeRoutine(endAlpha, onComplete));
    }

    private IEnumerator FadeRoutine(float targetAlpha, System.Action onComplete)
    {
        float startAlpha = canvasGroup.alpha;
        float time = 0f;

        // A fadeDuration of 0 or less skips the loop and sets the target alpha at once.
        while (time < fadeDuration)
        {
            time += Time.unscaledDeltaTime; // WICHTIG: Unscaled für Pausen-Menü Support!
            canvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, time / fadeDuration);
            yield return null;
        }

        // Ensure final value is exact
        canvasGroup.alpha = targetAlpha;
        
        // Deactivate panel when fully transparent to allow UI interaction
        if (targetAlpha <= 0f)
        {
            // Deactivating here ends this coroutine after the current step finishes, so the
            // callback and the reset below still run.
            gameObject.SetActive(false);
        }

        // Cleared before the callback, so a fade started inside the callback keeps its handle and
        // a later fade can still stop it.
        _fadeCoroutine = null;
        // Call callback AFTER panel is disabled
        onComplete?.Invoke();
    }
}
