/*
 * Data asset for one arena theme: the ID that EnvironmentService.ApplyTheme matches, eight sprites
 * it copies onto scene renderers, and three flags that show or hide the light highlight, ground
 * accent and blocker shadows.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "NewTheme", menuName = "Arkanoid/EnvironmentTheme")]
public class EnvironmentTheme : ScriptableObject
{
    [Tooltip("This ID must match the 'visualID' in your level JSON data (e.g., 1)")]
    public int themeID;

    [Header("Sprites")]
    public Sprite background;
    public Sprite floor;
    public Sprite rearLeftBlocker;
    public Sprite rearRightBlocker;
    public Sprite frontLeftBlocker;
    public Sprite frontRightBlocker;
    public Sprite groundBlocker;
    public Sprite groundAccent;



    [Header("Extras")]
    public bool showLightHighlight = true;
    public bool showGroundAccent = true;
    public bool showBlockerShadows = true;
}
