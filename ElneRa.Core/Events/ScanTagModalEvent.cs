/*
 * A Prism event carrying a ScanTagModalContainer, alongside an enum listing Open, Update and
 * Close.
 */
namespace ElneRa.Core.Events
{
    using Models.Calibration;
    using Prism.Events;

    public class ScanTagModalEvent : PubSubEvent<ScanTagModalContainer>
    {
    }

    public enum ScanTagModalEventEnum
    {
        Open,
        Update,
        Close,

    }


}
