using ElneRa.Core.Events;
using Prism.Events;
namespace ElneRa.Core.Models.Calibration
{
    public class ScanTagModalContainer : INavigationPayload
    {
        /// <summary>
        /// Defaults to Open, with an empty subtitle and no error message.
        /// </summary>
        public ScanTagModalContainer()
        {
            Event = ScanTagModalEventEnum.Open;
            SubTitle = "";
            ErrorMessage = null;
        }

        /// <summary>
        /// Sets only Event, so SubTitle stays null, unlike with the parameterless constructor.
        /// </summary>
        public ScanTagModalContainer(ScanTagModalEventEnum _event) => Event = _event;

        public ScanTagModalEventEnum Event { get; set; }

        /// <summary>
        /// The regular title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// The error title.
        /// </summary>
        public string ErrorTitle { get; set; }

        /// <summary>
        /// The regular subtitle.
        /// </summary>
        public string SubTitle { get; set; }

        /// <summary>
        /// Content of the error message.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Regular callback.
        /// </summary>
        public System.Action Callback { get; set; }

        /// <summary>
        /// Token of an event subscription tied to this modal.
        /// </summary>
        public SubscriptionToken SubscriptionToken { get; set; }

        public string ButtonText { get; set; }
    }

}
