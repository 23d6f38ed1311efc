/*
 * Holds references to the main menu's UI objects, assigned in the inspector. It exposes the most
 * recently awakened instance through a static property, which MainMenuManager reads once
 * MainMenuScene has loaded.
 */
using Arkanoid;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Provides context for the MainMenu scene, using explicit serialized references.
/// </summary>
public class MainMenuSceneContext : MonoBehaviour
{
    public static MainMenuSceneContext Instance { get; private set; }

    public MainMenuUI mainMenuUI;
    public Transform levelSelectionContent;

    [Header("Credits Panel")]
    public GameObject creditsPanel;
    public TextMeshProUGUI creditsTitleText;
    public TextMeshProUGUI creditsContentText;

    [Header("Achievements Panel")]
    public GameObject achievementsPanel;
    public Transform achievementsContent;
    public TextMeshProUGUI achievementsTitleText;
    public Button achievementsBackButton;

    [Header("Load Level Panel")]
    public TextMeshProUGUI loadLevelTitleText;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        // This check stops a context that is being destroyed from clearing a newer instance that
        // has already replaced it in Awake.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
