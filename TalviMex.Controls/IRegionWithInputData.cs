/*
 * Contract for regions with a readable and settable input-data visibility flag.
 */
namespace TalviMex.Controls
{
    public interface IRegionWithInputData {
        bool InputDataVisibility { get; set; }
    }
}
