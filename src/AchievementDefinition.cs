/*
 * Describes one achievement as an editor-created asset: an identifier, display text, an icon and
 * the Steam API name. The properties expose these values read-only.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewAchievement", menuName = "Arkanoid/Achievements/Definition")]
public class AchievementDefinition : ScriptableObject
{
    [Header("Identity")]
    [SerializeField] private string _id;
    [SerializeField] private string _displayName;
    [TextArea(3, 5)]
    [SerializeField] private string _description;
    [SerializeField] private Sprite _icon;

    [Header("Steam Integration")]
    [Tooltip("The API Name defined in the Steamworks Partner dashboard.")]
    [SerializeField] private string _steamApiName;

    // Properties
    public string Id => _id;
    public string DisplayName => _displayName;
    public string Description => _description;
    public Sprite Icon => _icon;
    public string SteamApiName => _steamApiName;

    /// <summary>
    /// Runs in the editor when the asset changes. An empty identifier is filled with the asset's
    /// own name, so each definition has a non-empty Id for the local storage key.
    /// </summary>
    private void OnValidate()
    {
        if (string.IsNullOrEmpty(_id))
        {
            _id = this.name;
        }
    }
}
