/*
 * Holds the raw metadata strings that QrCodeContainer reads by index.
 */
namespace ElneRa.Core.Models
{
    public class QrCodeFlatContainer
    {
        public string[] MetaData { set; get; }
    }
}
