/*
 * Shakes the main camera and forwards chromatic-aberration pulses in response to game events, as a
 * single instance kept across scene loads. Start subscribes the handlers and a scene-load hook,
 * and every scene load re-reads Camera.main and its resting local position, which each shake
 * returns the camera to when it ends. Brick shift and impact events map to shakes using config
 * values or hard-coded fallbacks, while last-ball-lost and game-over both pulse the whole-screen
 * effect. Only one shake coroutine runs at a time.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CameraEffectsService : MonoBehaviour
{
    public static CameraEffectsService Instance { get; private set; }

    [Header("Shake Settings")]
    [SerializeField] private GameConfig config;
    [SerializeField] private float defaultShakeDuration = 0.2f;
    [SerializeField] private float defaultShakeMagnitude = 0.1f;

    private Vector3 _originalPos;
    private Camera _mainCamera;
    private Coroutine _shakeCoroutine;

    private void Awake()
    {
        if (config == null)
        {
            Debug.LogWarning("The script CameraEffectsService is missing a reference to config");
        }

        if (Instance == null)
        {
            Instance = this;
            // DontDestroyOnLoad applies only to root objects, so the object is detached from any
            // parent first.
            transform.SetParent(null);
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        InitializeCamera();

        // Subscribe to events
        GameEvents.OnBricksShifted += HandleBricksShifted;
        GameEvents.OnBricksImpacted += HandleBricksImpacted;
        GameEvents.OnLastBallLost += HandleLastBallLost;
        GameEvents.OnGameOverTriggered += HandleGameOver;

        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void InitializeCamera()
    {
        _mainCamera = Camera.main;
        if (_mainCamera != null)
        {
            _originalPos = _mainCamera.transform.localPosition;
        }
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        InitializeCamera();
    }

    private void OnDestroy()
    {
        // The check keeps a destroyed duplicate from clearing Instance or removing the live
        // instance's handlers.
        if (Instance == this)
        {
            GameEvents.OnBricksShifted -= HandleBricksShifted;
            GameEvents.OnBricksImpacted -= HandleBricksImpacted;
            GameEvents.OnLastBallLost -= HandleLastBallLost;
            GameEvents.OnGameOverTriggered -= HandleGameOver;
            SceneManager.sceneLoaded -= OnSceneLoaded;

            Instance = null;
        }
    }

    private void HandleLastBallLost()
    {
        PulseChromaticAberration();
    }

    private void HandleBricksShifted()
    {
        if (config != null)
        {
            Shake(config.brickSlideShakeDuration, config.brickSlideShakeMagnitude, config.brickSlideShakeDelay);
        }
        else
        {
            Shake(0.3f, 0.15f, 0.1f); // Fallback defaults
        }
    }

    private void HandleBricksImpacted()
    {
        if (config != null)
        {
            Shake(config.brickImpactShakeDuration, config.brickImpactShakeMagnitude, config.brickImpactShakeDelay);
        }
        else
        {
            Shake(0.4f, 0.25f, 0f); // Fallback defaults
        }
    }

    private void HandleGameOver()
    {
        PulseChromaticAberration();
    }

    /// <summary>
    /// A negative duration or magnitude selects the serialized defaults, so Shake() with no
    /// arguments gives 0.2 s at 0.1 units as authored. If no camera is found even after re-reading
    /// Camera.main, the call does nothing.
    /// </summary>
    public void Shake(float duration = -1f, float magnitude = -1f, float delay = 0f)
    {
        if (_mainCamera == null)
        {
            InitializeCamera();
        }

        if (_mainCamera == null) return;

        float dur = duration < 0 ? defaultShakeDuration : duration;
        float mag = magnitude < 0 ? defaultShakeMagnitude : magnitude;

        // Stopping the running shake first keeps two coroutines from writing the camera position
        // at once.
        if (_shakeCoroutine != null)
        {
            StopCoroutine(_shakeCoroutine);
        }

        _shakeCoroutine = StartCoroutine(ShakeRoutine(dur, mag, delay));
    }

    private IEnumerator ShakeRoutine(float duration, float magnitude, float delay)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        float elapsed = 0f;
        // The base is the stored resting position, not the current one, so a shake that interrupts
        // another still settles at rest rather than at a shaken offset.
        Vector3 basePos = _originalPos;

        while (elapsed < duration)
        {
            if (_mainCamera == null) break;

            // Each frame picks a fresh offset; with magnitude 0.1, x and y each land anywhere in
            // [-0.1, 0.1] around the base and z is left unchanged.
            float x = Random.Range(-1f, 1f) * magnitude;
            float y = Random.Range(-1f, 1f) * magnitude;

            _mainCamera.transform.localPosition = new Vector3(basePos.x + x, basePos.y + y, basePos.z);

            // A zero or negative duration skips the loop, and the camera is simply set back to the
            // base.
            elapsed += Time.deltaTime;
            yield return null;
        }

        if (_mainCamera != null)
        {
            _mainCamera.transform.localPosition = basePos;
        }
        
        _shakeCoroutine = null;
    }

    public void PulseChromaticAberration()
    {
        if (WholeScreenEffectsManager.Instance != null)
        {
            WholeScreenEffectsManager.Instance.PulseChromaticAberration();
        }
    }
}
