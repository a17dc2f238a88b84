/*
 * Groups the units of one dimension by unit system and picks a preferred unit for a requested
 * system. When that system is missing it falls back to an "All" group, then to any group.
 */
using System.Collections.Generic;

namespace TalviMex.Manager {
public class DimensionInfo {
	readonly Dictionary<string, List<UnitInfo>> Systems;

	public bool ContainsBaseUnit {
		get;
		private set;
	}

	public string Description {
		get;
		private set;
	}

	public DimensionInfo(string description) {
		Description = description;
		Systems = new Dictionary<string, List<UnitInfo>>();
	}

	/// <summary>
	/// Adds any unit, not only base units, to the list for its system and creates that list on
	/// first use; once ContainsBaseUnit is true it stays true.
	/// </summary>
	public void TryInsertBaseUnit(UnitInfo ui) {
		List<UnitInfo> collection;

		if (Systems.ContainsKey(ui.System))
			collection = Systems[ui.System];
		else {
			collection = new List<UnitInfo>();
			Systems.Add(ui.System, collection);
		}

		collection.Add(ui);

		if (!ContainsBaseUnit)
			ContainsBaseUnit = ui.IsBaseUnit;
	}

	public List<UnitInfo> GetUnitsBySystem(string system) {
		if (Systems.ContainsKey(system))
			return Systems[system];
		if (!string.IsNullOrEmpty(system) && Systems.ContainsKey("All"))
			return Systems["All"];
		foreach (var pair in Systems)
			return pair.Value;
		return new List<UnitInfo>();
	}

	/// <summary>
	/// Takes the first unit, and then each base unit replaces it, so the last base unit in the list
	/// wins.
	/// </summary>
	public UnitInfo FindBestUnitBySystem(string system) {
		UnitInfo bestUnit = null;
		foreach (var unit in GetUnitsBySystem(system)) {
			if (bestUnit == null)
				bestUnit = unit;
			else if (unit.IsBaseUnit)
				bestUnit = unit;
		}
		return bestUnit;
	}

	public override string ToString() {
		return Description + (ContainsBaseUnit ? " *" : string.Empty);
	}
}
}
