/// <summary>
/// Window modes, in the order of the settings dropdown, whose index is cast to this enum.
/// </summary>
public enum WindowMode
{
    Windowed,
    Borderless,
    Fullscreen
}
