/*
 * Keeps one value and one list of child regions for each language, keyed by language abbreviation,
 * and shows the entry for CurrentLanguage. Values are stored through SetTranslationValue and shown
 * through ShowTranslationValue, which passes the chosen value and children to the derived class's
 * LanguageChange and then raises the language-changed callback. SetCurrentValue picks which stored
 * language to show, and RemoveCurrentValue deletes the shown entry and picks again.
 */
using System.Collections.Generic;

using TalviMex.Manager;

namespace TalviMex.Controls
{
	public abstract class RegionTranslatable : RegionBase
	{
		#region Translations

		private class Translation
		{
			public object Value { get; set; }
			public ChildrenRegionsList Children { get; set; }
			/// <summary>
			/// Binds the child list to the new owner and assigns the value as it is.
			/// </summary>
			public Translation Copy(RegionBase region)
			{
				Translation result = new Translation();
				result.Value = Value;
				result.Children = new ChildrenRegionsList(Children, region);
				return result;
			}
		}

		private Dictionary<string, Translation> Translations { get; set; }

		public string CurrentLanguage { get; private set; }

		ValueLanguageChanged onValueLanguageChanged;

		/// <summary>
		/// Languages that have a stored entry, in dictionary order.
		/// </summary>
		public string[] AvailableLanguages
		{
			get
			{
				string[] result = new string[Translations.Keys.Count];
				Translations.Keys.CopyTo(result, 0);
				return result;
			}
		}

		#endregion Translations

		public RegionTranslatable(SessionProfile sessionProfile) : base(sessionProfile)
		{
			Translations = new Dictionary<string, Translation>();
			CurrentLanguage = sessionProfile.CurrentLanguage.Abbr;
		}

		public RegionTranslatable(RegionTranslatable region) : base(region)
		{
			// CopyTranslations fills this instance's dictionary and language, then SetCurrentValue
			// picks again by the session language.
			region.CopyTranslations(this);
			SetCurrentValue();
		}

		/// <summary>
		/// One child list for each stored language, so work over all children reaches every
		/// translation, not just the shown one.
		/// </summary>
		protected override ChildrenRegionsList[] GetAllChildren()
		{
			int i = 0;
			ChildrenRegionsList[] result = new ChildrenRegionsList[Translations.Count];
			foreach (KeyValuePair<string, Translation> translation in Translations)
			{
				result[i++] = translation.Value.Children;
			}
			return result;
		}

		/// <summary>
		/// Copies only entries whose keys appear in the global language list; entries under other
		/// keys are not carried over.
		/// </summary>
		private void CopyTranslations(RegionTranslatable region)
		{
			region.Translations = new Dictionary<string, Translation>();
			for (int i = GlobalProfile.AvailableLanguages.GetLength(0) - 1; i >= 0; i--)
			{
				if (Translations.ContainsKey(GlobalProfile.AvailableLanguages[i].Abbr))
					region.Translations.Add(GlobalProfile.AvailableLanguages[i].Abbr, Translations[GlobalProfile.AvailableLanguages[i].Abbr].Copy(region));
			}
			region.CurrentLanguage = CurrentLanguage;
		}

		private void LanguageChange(object value, ChildrenRegionsList children)
		{
			// Children is set first so that the derived LanguageChange sees the child list of the
			// language being shown.
			Children = children; LanguageChange(value);
		}
		protected abstract void LanguageChange(object value);
		public void SetTranslationValue(object value)
		{
			SetTranslationValue(value, Children);
		}
		public void SetTranslationValue(object value, string lang)
		{
			// Switches the language and starts an empty child list for it before storing the
			// value.
			CurrentLanguage = lang;
			Children = new ChildrenRegionsList(this);
			SetTranslationValue(value, Children);
		}

		private void SetTranslationValue(object value, ChildrenRegionsList children)
		{
			Translation translation;
			if (!Translations.TryGetValue(CurrentLanguage, out translation))
			{
				translation = new Translation();
				Translations.Add(CurrentLanguage, translation);
			}
			translation.Value = value;
			translation.Children = children;
		}
		public bool GetTranslation(string lang, out object value, out ChildrenRegionsList children)
		{
			Translation getTranslation;
			if (Translations.TryGetValue(lang, out getTranslation))
			{
				value = getTranslation.Value;
				children = getTranslation.Children;
				return true;
			}
			value = null;
			children = null;
			return false;
		}
		public void ShowTranslationValue(string lang)
		{
			CurrentLanguage = lang;
			object value;
			ChildrenRegionsList children;
			Translation getTranslation;
			// A language with no entry is shown as an empty string with a new child list, and
			// SetTranslationValue then stores that empty entry, so showing a language leaves an
			// entry for it.
			if (Translations.TryGetValue(CurrentLanguage, out getTranslation))
			{
				value = getTranslation.Value;
				children = getTranslation.Children;
			}
			else
			{
				value = string.Empty;
				children = new ChildrenRegionsList(this);
			}

			SetTranslationValue(value, children);
			LanguageChange(value, children);

			if (onValueLanguageChanged != null)
			{
				onValueLanguageChanged(this, true);
			}
		}

		public void SetCurrentValue()
		{
			string lang;
			if (SessionProfile == null)
			{
				lang = CurrentLanguage;
			}
			else
			{
				lang = SessionProfile.CurrentLanguage.Abbr;
			}
			// Order of preference: the session language, else ENG, else the stored language with
			// the lowest index in the global list (the loop runs downward, so firstAvail ends on
			// the lowest), else ENG when nothing is stored, else the first stored key, which is
			// not in the global list. Matching against the global list ignores case.
			int indexDefLang = -1, indexAvailLang = -1, firstAvail = -1;
			for (int i = GlobalProfile.AvailableLanguages.GetLength(0) - 1; i >= 0; i--)
			{
				if (Translations.ContainsKey(GlobalProfile.AvailableLanguages[i].Abbr))
				{
					firstAvail = i;
					if (GlobalProfile.AvailableLanguages[i].Abbr.Equals("ENG", System.StringComparison.InvariantCultureIgnoreCase))
						indexDefLang = i;
					if (GlobalProfile.AvailableLanguages[i].Abbr.Equals(lang, System.StringComparison.InvariantCultureIgnoreCase))
						indexAvailLang = i;
				}
			}
			string tmp;

			if (indexAvailLang != -1)
			{
				tmp = GlobalProfile.AvailableLanguages[indexAvailLang].Abbr;
			}
			else if (indexDefLang != -1)
			{
				tmp = GlobalProfile.AvailableLanguages[indexDefLang].Abbr;
			}
			else if (firstAvail != -1)
			{
				tmp = GlobalProfile.AvailableLanguages[firstAvail].Abbr;
			}
			else if (Translations.Count == 0)
			{
				tmp = "ENG".ToUpper();
			}
			else
			{
				Dictionary<string, Translation>.Enumerator enumerator = Translations.GetEnumerator();
				enumerator.MoveNext();
				tmp = enumerator.Current.Key.ToString();
			}

			ShowTranslationValue(tmp);
		}

		public bool ContainsTranslationValue(string lang)
		{
			return Translations.ContainsKey(lang);
		}

		public bool RemoveCurrentValue()
		{
			// Refuses only when the single stored entry belongs to the current language, so the
			// last translation is kept and false is returned.
			if (Translations.Count != 0 && (Translations.Count > 1 || !Translations.ContainsKey(CurrentLanguage)))
			{
				Translations.Remove(CurrentLanguage);
				SetCurrentValue();
				PrePainter();
				return true;
			}
			return false;
		}

		public override string ToString()
		{
			object value;
			ChildrenRegionsList children;
			// Returns null when the current language has no entry.
			if (GetTranslation(CurrentLanguage, out value, out children))
			{
				return value.ToString();
			}
			return null;
		}
	}
}
