using System;
using UnityEngine;

/// <summary>
/// Game-wide events. They are plain delegate fields, not events, because the classes that own the
/// moments (LevelManager, Brick, BallService, SettingsManager) raise them from outside.
/// </summary>
public static class GameEvents
{
    public static Action OnLevelCleared;
    public static Action OnGameOverTriggered;
    public static Action OnBricksShifted;
    public static Action OnBricksImpacted;
    public static Action OnBallCountChanged;
    public static Action OnLastBallLost;

    /// <summary>Theme (visualID), then level ID.</summary>
    public static Action<int, int> OnLevelDisplayUpdated;

    /// <summary>The 0-based index of the level that started.</summary>
    public static Action<int> OnLevelStarted;

    public static Action<Vector3> OnBrickDestroyed;
    public static Action<Vector3> OnBallSpawned;
    public static Action<GameObject> OnBallLost;

    /// <summary>Clutter intensity from 0 (off) to 1.</summary>
    public static Action<float> OnClutterSettingsChanged;
}
