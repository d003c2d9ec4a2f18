/*
 * Exposes a settable DataContext so it can be assigned through this interface.
 */
namespace ElneRa.Core
{
    public interface ISupportDataContext
    {
        object DataContext { get; set; }
    }
}
