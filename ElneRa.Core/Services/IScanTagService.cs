/*
 * Declares starting a tag scan and cancelling it.
 */
using ElneRa.Core.Models;

namespace ElneRa.Core.Services
{
    public interface IScanTagService
    {
        void StartScan();
        void CancelScan();
    }
}
