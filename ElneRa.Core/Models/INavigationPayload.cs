namespace ElneRa.Core.Models
{
    /// <summary>
    /// Marks what may travel as NavigationParameterNames.Payload.
    /// </summary>
    public interface INavigationPayload
    {
    }
}
