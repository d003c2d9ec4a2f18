/*
 * Wraps an exception message as a navigation payload for an error view.
 */
namespace ElneRa.Core.Models
{
    public class ErrorMessage : INavigationPayload
    {
        public ErrorMessage(string exceptionMessage)
        {
            this.Message = exceptionMessage;
        }

        public string Message { get; set; }
    }
}
