/*
 * Contract for evaluable document objects holding math: rename and special-character modes with
 * calls to start, stop or set them, the last Store, conversion to a text region, and the selected
 * and side Term arrays.
 */
using TalviMex.Manager;
using TalviMex.Math;

namespace TalviMex.Controls
{
    public interface IRegionWithMath : IDocumentObject, IEvaluable {
        bool Rename { get; }

        Store LastStore { get; set; }

        bool IsSpecCharsMode { get; }

        bool TryConvertToText(ref string value, out RegionBase newRegion);

        void SetSpecCharsMode(bool value);

        void StartRename();

        void StopRename();

        Term[] GetSelectedItems();

        Term[] GetSideElements();
    }
}
