/*
 * Drives the pickers that insert a function, unit or operator name into a worksheet. Each subclass
 * gives a list of category names and a GetItems for a selected index. Index 0 stands for all
 * categories, and index i stands for Categories[i - 1]. GetCurrentItems filters those terms by a
 * search pattern, turns them into sorted list rows and flags rows that share a name. Perform then
 * writes the chosen row's name, with an argument stub, into the worksheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalviMex.Controls;
using TalviMex.Manager;
using TalviMex.Drawing;
namespace TalviMex.Controls
{
	public abstract class SelectDialogInfo
	{
		protected SessionProfile sessionProfile;
		private string title;
		protected string Title {
			set => title = value;
		}
		public string CategoriesTitle {
			get;
			protected set;
		}
		public string ItemsTitle {
			get;
			protected set;
		}
		public IList<string> Categories {
			get;
			protected set;
		}
		public abstract IEnumerable<IDetailedTerm> GetItems(int selIndex);
		public SelectDialogInfo (SessionProfile sessionProfile)
		{
			this.sessionProfile = sessionProfile;
		}
		/// <summary>
		/// A null or empty pattern matches everything; otherwise the pattern must appear, ignoring
		/// case, in the text or the description.
		/// </summary>
		bool CanBeShown (string text, string description, string pattern)
		{
			return string.IsNullOrEmpty(pattern) || text.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) != -1 || description.IndexOf(pattern, StringComparison.OrdinalIgnoreCase) != -1;
		}
		public List<ListBoxItem> GetCurrentItems (int selIndex, string pattern)
		{
			List<ListBoxItem> list = new List<ListBoxItem>();
			foreach (IDetailedTerm current in this.GetItems(selIndex)) {
				Term term = current.ToTerm(this.sessionProfile);
				string text = string.IsNullOrEmpty(current.Title) ? term.Text : current.Title;
				if (this.CanBeShown(text, current.Description, pattern)) {
					// Functions always get at least one argument slot, so a zero count still opens
					// a bracket; other terms get none.
					int argsCount = (term.Type == TermType.Function) ? ((term.ArgsCount > 0) ? term.ArgsCount : 1) : 0;
					ListBoxItem item = new ListBoxItem(term.Text, current.Title, current.GetDetails(this.sessionProfile), argsCount, -1);
					// Rows equal under ListBoxItem's own equality are added once, which removes
					// units that FindUnit listed more than once.
					if (!list.Contains(item)) {
						list.Add(item);
					}
				}
			}
			list.Sort();
			// Only neighbouring rows are compared, so rows with the same name are flagged only
			// when the sort places them next to each other.
			for (int i = 0; i < list.Count; i++) {
				if (i > 0 && list[i].Name == list[i - 1].Name) {
					list[i].DrawChildCount = true;
					list[i - 1].DrawChildCount = true;
				}
			}
			return list;
		}
		public void Perform (Worksheet worksheet, ListBoxItem item)
		{
			string text = item.Name;
			if (item.ArgsCount > 0) {
				// For name "sum", 3 arguments and separator ';' the result is "sum(;;". One
				// argument gives "sum(", and zero gives just "sum". No closing bracket is added.
				text += '(';
			}
			for (int i = 1; i < item.ArgsCount; i++) {
				text += worksheet.SessionProfile.ArgumentsSeparator.ToString();
			}
			worksheet.Insert(text);
		}
	}
}
namespace TalviMex.Controls
{
	public class SelectFunctionDialogInfo : SelectDialogInfo
	{
		/// <summary>
		/// Lines up function sections with their localized labels. The enumeration order of this
		/// map sets both the order of Categories and how GetFunctionSection reads an index.
		/// </summary>
		private readonly Dictionary<FunctionSections, string> catMap;
		public SelectFunctionDialogInfo (SessionProfile sessionProfile) : base(sessionProfile)
		{
			this.CategoriesTitle = this.sessionProfile.CurrentLanguage.StringsGUI[97];
			this.ItemsTitle = this.sessionProfile.CurrentLanguage.StringsGUI[96];
			this.Title = this.sessionProfile.CurrentLanguage.StringsGUI[74] + " - " + this.sessionProfile.CurrentLanguage.StringsGUI[88];
			this.catMap = new Dictionary<FunctionSections, string>
			{
				{
					FunctionSections.Unknown,
					sessionProfile.CurrentLanguage.StringsGUI[92]
				},
				{
					FunctionSections.Statistical,
					sessionProfile.CurrentLanguage.StringsGUI[93]
				},
				{
					FunctionSections.Financial,
					sessionProfile.CurrentLanguage.StringsGUI[94]
				},
				{
					FunctionSections.Logical,
					sessionProfile.CurrentLanguage.StringsGUI[95]
				},
				{
					FunctionSections.Matrix,
					sessionProfile.CurrentLanguage.StringsGUI[146]
				},
				{
					FunctionSections.Vector,
					sessionProfile.CurrentLanguage.StringsGUI[245]
				},
				{
					FunctionSections.Complex,
					sessionProfile.CurrentLanguage.StringsGUI[246]
				}
			};
			this.Categories = new List<string>();
			foreach (KeyValuePair<FunctionSections, string> current in this.catMap) {
				this.Categories.Add(current.Value);
			}
		}
		/// <summary>
		/// Counts from 1, so index 1 maps to the first entry (Unknown). Index 0, or any index past
		/// the entries, falls back to All.
		/// </summary>
		private FunctionSections GetFunctionSection (int value)
		{
			int num = 1;
			foreach (KeyValuePair<FunctionSections, string> current in this.catMap) {
				if (num == value) {
					return current.Key;
				}
				num++;
			}
			return FunctionSections.All;
		}
		public override IEnumerable<IDetailedTerm> GetItems (int selIndex)
		{
			FunctionSections category = this.GetFunctionSection(selIndex);
			foreach (PluginInfo current in GlobalProfile.Plugins) {
				bool enabled = current.Enabled;
				if (enabled) {
					IPluginHandleEvaluation pluginHandleEvaluation = current.Plugin as IPluginHandleEvaluation;
					if (pluginHandleEvaluation != null) {
						// Runs once for each enabled evaluation plugin, just before that plugin is
						// asked for its terms.
						this.sessionProfile.MakeGlobal();
						foreach (TermInfo current2 in pluginHandleEvaluation.GetTermsHandled(this.sessionProfile)) {
							bool visible = current2.Visible;
							if (current2.Type != TermType.Operator && visible) {
								// Plugin sections are tested as flags against the category. Terms
								// with no section show up only under index 0.
								if ((current2.Section & category) != FunctionSections.None || (selIndex == 0 && current2.Section == FunctionSections.None)) {
									yield return current2;
								}
							}
						}
					}
				}
			}
			// Built-in sections must equal the category exactly; index 0 lists every visible
			// built-in function.
			foreach (TermInfo current2 in this.sessionProfile.BuiltInFunctions) {
				if (current2.Visible && (category == current2.Section || selIndex == 0)) {
					yield return current2;
				}
			}
			yield break;
		}
	}
}
namespace TalviMex.Controls
{
	public class SelectUnitDialogInfo : SelectDialogInfo
	{
		/// <summary>
		/// Serves as the "all" dimension. It is left out of the categories and matched in FindUnit
		/// as a wildcard.
		/// </summary>
		private string UnitSectionsAll {
			get {
				return sessionProfile.CurrentLanguage.StringsGUI[91];
			}
		}
		public SelectUnitDialogInfo (SessionProfile sessionProfile) : base(sessionProfile)
		{
			this.CategoriesTitle = this.sessionProfile.CurrentLanguage.StringsGUI[247] + "/" + this.sessionProfile.CurrentLanguage.StringsGUI[624];
			this.ItemsTitle = this.sessionProfile.CurrentLanguage.StringsGUI[248];
			this.Title = this.sessionProfile.CurrentLanguage.StringsGUI[249];
			List<string> list = new List<string>();
			this.FillInDimensions(this.sessionProfile.CurrentUnits.LinearUnitsCurrent, list);
			this.FillInDimensions(this.sessionProfile.CurrentUnits.NonLinearUnitsCurrent, list);
			List<string> list2 = new List<string>();
			foreach (string current in list) {
				if (!(current == UnitSectionsAll)) {
					list2.Add(current);
				}
			}
			list2.Sort();
			this.Categories = list2;
		}
		/// <summary>
		/// Calls the action once for each non-empty property of a unit. A unit with none is
		/// reported once under its dimension description instead.
		/// </summary>
		void IterateThroughDimensions(Dictionary<string,UnitInfo> units, DimensionSearchDelegate action) {
			foreach (KeyValuePair<string,UnitInfo> current in units) {
				bool flag = false;
				foreach (string text in current.Value.Properties) {
					if (!string.IsNullOrEmpty(text)) {
						action(text, current.Key, current.Value);
						flag = true;
					}
				}
				if (!flag) {
					action(current.Value.DimensionDescription, current.Key, current.Value);
				}
			}
		}
		void FillInDimensions(Dictionary<string,UnitInfo> units, List<string> dimensions)
		{
			this.IterateThroughDimensions(units, delegate(string prop, string label, UnitInfo description)
			{
				if (!dimensions.Contains(prop)) {
					dimensions.Add(prop);
				}
			});
		}
		void FindUnit(Dictionary<string,UnitInfo> units, string dimension, List<IDetailedTerm> list) {
			// A unit is added once for each matching property, so under the wildcard a unit with
			// several properties appears several times.
			IterateThroughDimensions(units, delegate(string prop, string label, UnitInfo unit) {
				if (prop == dimension || dimension == UnitSectionsAll) {
					list.Add(unit);
				}
			});
		}
		public override IEnumerable<IDetailedTerm> GetItems (int selIndex)
		{
			string dimension;
			if (selIndex == 0) {
				dimension = UnitSectionsAll;
			} else {
				dimension = Categories[selIndex - 1];
			}
			List<IDetailedTerm> list = new List<IDetailedTerm>();
			// Linear units are collected first, then non-linear ones.
			this.FindUnit(sessionProfile.CurrentUnits.LinearUnitsCurrent, dimension, list);
			this.FindUnit(sessionProfile.CurrentUnits.NonLinearUnitsCurrent, dimension, list);
			return list;
		}
		private delegate void DimensionSearchDelegate(string prop, string label, UnitInfo unit);
	}
}

namespace TalviMex.Controls
{
	public class SelectOperatorDialogInfo : SelectDialogInfo
	{
		public SelectOperatorDialogInfo (SessionProfile sessionProfile) : base(sessionProfile)
		{
			// Operators have no categories, so Categories stays unset and GetItems ignores the
			// index.
			this.CategoriesTitle = string.Empty;
			this.ItemsTitle = sessionProfile.CurrentLanguage.StringsGUI[188];
			this.Title = this.sessionProfile.CurrentLanguage.StringsGUI[74] + " - " + this.sessionProfile.CurrentLanguage.StringsGUI[188];
		}
		public override IEnumerable<IDetailedTerm> GetItems (int selIndex)
		{
			foreach (OperatorInfo current in sessionProfile.BuiltInOperators) {
				yield return current;
			}
			yield break;
		}
	}
}
