using UnityEngine;

/// <summary>
/// Stand-in that always reports Steam as not initialized.
/// </summary>
[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
    /// <summary>
    /// Always false, so any check on it treats Steam as unavailable.
    /// </summary>
    public static bool Initialized { get { return false; } }
}
