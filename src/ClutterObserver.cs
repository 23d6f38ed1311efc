/*
 * Scales a sibling ParticleSystem's particle cap and emission rate by the clutter intensity
 * setting, and reapplies it whenever that setting changes while the component is enabled. The
 * authored values are captured once in Awake, which runs before OnEnable, so every application
 * scales from the originals instead of compounding.
 */
using UnityEngine;

public class ClutterObserver : MonoBehaviour
{
    private ParticleSystem _particleSystem;
    
    // Original authored values (before intensity scaling)
    private int _baseMaxParticles;
    private float _baseEmissionRate;
    
    private bool _isInitialized;

    private void Awake()
    {
        _particleSystem = GetComponent<ParticleSystem>();
        if (_particleSystem == null)
        {
            Debug.LogWarning("ClutterObserver on " + gameObject.name + " requires a ParticleSystem component.");
            enabled = false;
            return;
        }

        // Capture the base values from the inspector/prefab
        _baseMaxParticles = _particleSystem.main.maxParticles;
        // Only the constant part of the rate curve is captured.
        _baseEmissionRate = _particleSystem.emission.rateOverTime.constant;
        
        _isInitialized = true;
    }

    private void OnEnable()
    {
        GameEvents.OnClutterSettingsChanged += ApplyClutterSettings;

        // Initialize with current setting if SettingsManager exists
        if (SettingsManager.Instance != null)
        {
            ApplyClutterSettings(SettingsManager.Instance.ClutterIntensity);
        }
    }

    private void OnDisable()
    {
        GameEvents.OnClutterSettingsChanged -= ApplyClutterSettings;
    }

    private void ApplyClutterSettings(float intensity)
    {
        if (!_isInitialized || _particleSystem == null) return;
        
        var mainModule = _particleSystem.main;
        var emissionModule = _particleSystem.emission;

        // Intensities at or below 0.01 turn emission off completely. Above that, a base cap of 200
        // at intensity 0.5 becomes 100, and the cap never drops below 1, so a cap of 50 at 0.011
        // rounds 0.55 up to 1.
        if (intensity <= 0.01f)
        {
            mainModule.maxParticles = 0;
            emissionModule.rateOverTime = 0f;
        }
        else
        {
            mainModule.maxParticles = Mathf.Max(1, Mathf.RoundToInt(_baseMaxParticles * intensity));
            emissionModule.rateOverTime = _baseEmissionRate * intensity;
        }
    }
}
