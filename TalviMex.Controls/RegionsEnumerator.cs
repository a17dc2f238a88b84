using System.Collections.Generic;
using TalviMex.Manager;
using TalviMex.Math;

namespace TalviMex.Controls
{
	/// <summary>
	/// Walks a list of regions and builds the definitions store that holds at the current region.
	/// </summary>
	public class RegionsEnumerator : ObjectsEnumerator<RegionBase>
	{
		/// <summary>
		/// The enumerator whose definitions come before every region of this one (for example the
		/// body for a header list), or null.
		/// </summary>
		internal readonly RegionsEnumerator defManager;

		/// <summary>
		/// Definitions that hold for the whole worksheet, whatever the region's place.
		/// </summary>
		public List<Definition> AbsoluteDefinitions { get; set; }

		public RegionsEnumerator(List<RegionBase> regions, ContentPlacement placement)
			: base(regions, placement)
		{ }

		public RegionsEnumerator(List<RegionBase> regions, ContentPlacement placement, RegionsEnumerator defManager)
			: base(regions, placement)
		{
			this.defManager = defManager;
		}

		private RegionsEnumerator(RegionsEnumerator enumerator, int stopIndex)
			: base(enumerator, stopIndex)
		{
			this.defManager = enumerator.defManager;
			this.AbsoluteDefinitions = enumerator.AbsoluteDefinitions;
		}

		public override ObjectsEnumerator<RegionBase> GetSubEnumerator(int stopIndex)
		{
			return new RegionsEnumerator(this, stopIndex);
		}

		/// <summary>
		/// Builds a store with the absolute definitions and then the definitions of every evaluable
		/// region before the current one, in order, so it holds what the current region sees.
		/// </summary>
		public Store CreateStore(EvaluationContext context)
		{
			Store store = this.defManager != null ? this.defManager.CreateStore(context) : new Store(context);
			if (this.AbsoluteDefinitions != null)
			{
				foreach (Definition definition in this.AbsoluteDefinitions)
					store.AddDefinition(definition, definition.IsCalculated);
			}
			ObjectsEnumerator<RegionBase> before = this.GetSubEnumerator(-1);
			while (before.MoveNext())
			{
				if (before.Evaluable)
					AddDefinitions(store, (RegionEvaluable)before.Current);
			}
			return store;
		}

		/// <summary>
		/// Puts into the store what an evaluated region defined and removed.
		/// </summary>
		internal static void AddDefinitions(Store store, RegionEvaluable region)
		{
			if (region.Values != null)
			{
				foreach (Definition definition in region.Values)
					store.AddDefinition(definition, definition.IsCalculated);
			}
			if (region.DeletedValues != null)
			{
				foreach (IPrimitive deleted in region.DeletedValues)
					store.Clear(deleted);
			}
		}
	}
}
