using TalviMex.Manager;
using TalviMex.Math;

namespace TalviMex.Controls
{
	/// <summary>
	/// A 2-D plot: a canvas with the formula line under it; the canvas draws the functions of the
	/// formula line. Its storage holds the X range as the properties xMin and xMax.
	/// </summary>
	public class PlotRegion : RegionHolder<PlotCanvas>
	{
		public PlotRegion(SessionProfile sessionProfile) : base(sessionProfile)
		{
		}

		public PlotRegion(PlotRegion value) : base(value)
		{
		}

		public override RegionBase Clone()
		{
			return new PlotRegion(this);
		}

		public override void OnEvaluation(Store store)
		{
			canv.Evaluate(Terms, store);
			base.OnEvaluation(store);
		}

		public override void ToXml(StorageWriter storage, FileParsingContext parsingContext)
		{
			storage.Properties.SetSingle("xMin", canv.XMin);
			storage.Properties.SetSingle("xMax", canv.XMax);
			base.ToXml(storage, parsingContext);
		}

		public override void FromXml(StorageReader storage, FileParsingContext parsingContext)
		{
			canv.XMin = storage.Properties.GetSingle("xMin", canv.XMin);
			canv.XMax = storage.Properties.GetSingle("xMax", canv.XMax);
			base.FromXml(storage, parsingContext);
		}
	}
}
