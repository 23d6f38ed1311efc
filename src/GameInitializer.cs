/*
 * Brings up the game's services and manager singletons once, in a fixed order, when this component
 * wakes. It first registers new service instances with ServiceLocator, then initializes the save,
 * content and achievement systems, the core managers, the pool, and the gameplay services. It
 * makes sure a UINavigationService exists. The static flag is set before the static event is
 * raised, so a handler that runs during the event sees it as true, and code that subscribes later
 * can check the flag instead of waiting for the event.
 */
using UnityEngine;
using System;
using Arkanoid;
using NexusContentSystem.Core;
using NexusContentSystem.Modules.Achievements;

/// <summary>
/// Responsible for initializing all core managers in the correct order.
/// </summary>
public class GameInitializer : MonoBehaviour
{
    public static event Action OnManagersInitialized;
    public static bool AreManagersInitialized { get; private set; } = false;

    private void Awake()
    {
        InitializeManagers();
    }

    private void InitializeManagers()
    {
        // The flag is static, so a second GameInitializer in a later scene returns here and
        // neither registers nor initializes anything again.
        if (AreManagersInitialized)
            return;

        // Registration has to come before the Resolve calls below, or they would have nothing to
        // return for these interfaces.
        RegisterServices();

        // 0. Systems
        ServiceLocator.Resolve<INexusSaveService>()?.Initialize();
        ServiceLocator.Resolve<INexusContentService>()?.Initialize();
        ServiceLocator.Resolve<INexusAchievementService>()?.Initialize();

        // 1. Core Managers
        LocalizationManager.Instance?.Initialize();
        AudioManager.Instance?.Initialize();
        ControlsManager.Instance?.Initialize();
        SettingsManager.Instance?.Initialize();
        ScoreManager.Instance?.Initialize();
        LevelManager.Instance?.Initialize();
        MainMenuManager.Instance?.Initialize();
        ServiceLocator.Resolve<IAchievementService>()?.Initialize();

        // 2. Pool Management
        PoolService.Instance?.gameObject.SetActive(true);
        
        // 3. Gameplay Services
        PlayerService.Instance?.Initialize();
        BallService.Instance?.Initialize();
        NavigationService.Instance?.Initialize();

        // Safety: Create a default UINavigationService if one doesn't exist
        if (UINavigationService.Instance == null)
        {
            // The component is attached to the NavigationService's GameObject when there is one,
            // and otherwise to a new GameObject named UINavigationService.
            if (NavigationService.Instance != null)
            {
                NavigationService.Instance.gameObject.AddComponent<UINavigationService>();
            }
            else
            {
                GameObject uiNavGo = new GameObject("UINavigationService");
                uiNavGo.AddComponent<UINavigationService>();
            }
        }

        AreManagersInitialized = true;
        
        // Notify other objects that managers are ready
        OnManagersInitialized?.Invoke();
    }

    private void RegisterServices()
    {
        ServiceLocator.Register<INexusSaveService>(new NexusSaveService());
        ServiceLocator.Register<INexusContentService>(new NexusContentService());
        ServiceLocator.Register<INexusAchievementService>(new NexusAchievementService());
        
        ServiceLocator.Register<IAchievementService>(new AchievementService());
    }
}
