/// <summary>
/// Difficulty tiers, in the order of the settings dropdown, whose index is cast to this enum.
/// </summary>
public enum Difficulty
{
    UltraEasy,
    Easy,
    Normal,
    Hard
}
