namespace NexusContentSystem.Modules.Analytics
{
    /// <summary>
    /// The analytics module holds no code yet; this type gives its namespace, which BallController
    /// imports, something to stand on.
    /// </summary>
    internal static class AnalyticsModule
    {
    }
}
