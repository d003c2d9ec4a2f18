namespace ElneRa.Core
{
    /// <summary>
    /// Keys of the navigation parameters; Payload carries an INavigationPayload.
    /// </summary>
    public static class NavigationParameterNames
    {
        public const string Payload = "Payload";
    }
}
