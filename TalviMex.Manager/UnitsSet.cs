using System.Collections.Generic;

namespace TalviMex.Manager
{
    /// <summary>Contains lists of units used for display</summary>
    public class UnitsSet {
        /// <summary>
        /// Contains the dictionary list of units for linear measure in current active unit system
        /// </summary>
        public Dictionary<string, UnitInfo> LinearUnitsCurrent {
            // The setter is internal, so code outside this assembly can read and fill these
            // dictionaries but cannot replace them.
            get;
            internal set;
        }
        /// <summary>
        /// Contains the dictionary list of units for linear measure in standard unit system
        /// </summary>
        public Dictionary<string, UnitInfo> LinearUnitsStandard {
            get;
            internal set;
        }
        /// <summary>
        /// Contains the dictionary list of units for non-linear measure in current active unit system
        /// </summary>
        public Dictionary<string, UnitInfo> NonLinearUnitsCurrent {
            get;
            internal set;
        }
        /// <summary>
        /// Contains the dictionary list of units for non-linear measure in standard unit system
        /// </summary>
        public Dictionary<string, UnitInfo> NonLinearUnitsStandard {
            get;
            internal set;
        }
        /// <summary>
        /// Contains the dictionary of dimensions of available units
        /// </summary>
        public Dictionary<int, DimensionInfo> UnitsDimensions {
            get;
            internal set;
        }
        /// <summary>
        /// Contains the dictionary of unit systems available
        /// </summary>
        public List<string> UnitsSystems {
            // Each entry is the name of one unit system.
            get;
            internal set;
        }

        /// <summary>
        /// Initializes a new instance of the UnitsSet class with specified resources.
        /// </summary>
        public UnitsSet() {
            // The capacities only presize storage for the expected counts. Adding more entries
            // than this still works; the collection simply grows.
            LinearUnitsCurrent = new Dictionary<string, UnitInfo>(300);
            LinearUnitsStandard = new Dictionary<string, UnitInfo>(300);
            NonLinearUnitsCurrent = new Dictionary<string, UnitInfo>(5);
            NonLinearUnitsStandard = new Dictionary<string, UnitInfo>(5);
            // Keys are integer dimension identifiers, unlike the unit tables, which are keyed by
            // unit name.
            UnitsDimensions = new Dictionary<int, DimensionInfo>(40);
            UnitsSystems = new List<string>(3);
        }
    }
}
