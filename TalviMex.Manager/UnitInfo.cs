/*
 * Describes a measurement unit and how it converts. The constructor builds a "Metric" relation
 * tree from the factor, offset and connection term sequences. When an offset is given, it also
 * builds a flat term array for the reverse direction, which BackwardRelation exposes.
 * GetRelationByUnitSystem picks a relation by system name, ToString and GetRelationStr print the
 * definition, and ToTerm and GetDetails show the name with the session's decimal symbol.
 */
using System;
using System.Collections.Generic;

namespace TalviMex.Manager
{
	public class UnitInfo : IDetailedTerm
	{
		/// <summary>
		/// This is filled only when an offset is given; otherwise it stays null.
		/// </summary>
		readonly Term[] convertTo;
		readonly Term[] factor;
		readonly Term[] offset;
		readonly Term[] connection;
		#region Properties
		public string Text {get; private set;}
		public string[] DefaultNames {get; set;}
		public string[] Properties {get; set;}
		public string Description {get; private set;}
		public int DimensionId {get; private set;}
		public string DimensionDescription {get; private set;}
		public string System { get; private set; }
		string SynonymFor { set { synonymFor = value; } }
		public bool IsBaseUnit {get; private set;}
		public Dictionary<string, Entry> Relations { get; set; }
		public Term[] Factor { get { return factor; } }
		public Term[] Offset { get { return offset; } }
		public Term[] BackwardRelation { get { return convertTo; } }
		public string Title { get { return String.Empty; } }
		#endregion

		string synonymFor;

		public UnitInfo(string name, Term[] factor, Term[] offset, Term[] connection, string description, string dimensionDescription, int dimensionId, bool isBaseUnit, string system, string[] properties, string synonymFor)
		{
			Text = name;
			DimensionDescription = dimensionDescription;
			DimensionId = dimensionId;
			System = system;
			Properties = properties;
			SynonymFor = synonymFor;
			
			this.factor = factor;
			this.offset = offset;
			this.connection = connection;

			// The factor is left out when null or, for a base unit, when it is the single term
			// "1". The connection is left out when null or the single term "1". A base unit with
			// factor ["1"] and no connection therefore gets no relation.
			int factorLen = (this.factor != null && (!isBaseUnit || this.factor.Length != 1 || this.factor[0].Text != "1") ? this.factor.Length : 0);
			int connLen = (this.connection != null && (this.connection.Length != 1 || this.connection[0].Text != "1") ? this.connection.Length : 0);

			Entry ent;
			if (offset == null)
			{
				if (factorLen > 0 || connLen > 0)
				{
					if (connLen == 0)
						ent = Entry.Create(this.factor);
					else
						ent = new Entry("*", TermType.Operator, new [] {
							Entry.Create(this.factor),
							Entry.Create(this.connection) });
				}
				else
					ent = null;
			}
			else
			{
				Entry factorEntry;
				// The factor must not be null here, since its Length is read. The tree is ((empty
				// entry * factor) + offset) * connection, and the multiplication is dropped when
				// the factor is the single term "1".
				if (this.factor.Length == 1 && this.factor[0].Text == "1")
					factorEntry = new Entry(String.Empty);
				else
					factorEntry = new Entry("*", TermType.Operator,
						new Entry(String.Empty), Entry.Create(this.factor));

				ent = new Entry("*", TermType.Operator,
					new Entry("+", TermType.Operator,
						factorEntry,
						Entry.Create(this.offset)),
						Entry.Create(this.connection));

				int offsetLen = (this.offset != null && (this.factor.Length != 1 || this.factor[0].Text != "0")
					? this.offset.Length : 0);
				// One slot is added for each included part plus one operator slot for it. For
				// example, factor ["1.8"], offset ["32"] and no connection give 4 slots, filled as
				// 32, -, 1.8, /.
				convertTo = new Term[factorLen + connLen + offsetLen +
					(factorLen > 0 ? 1 : 0) +
					(offsetLen > 0 ? 1 : 0) +
					(connLen > 0 ? 1 : 0)];

				if (convertTo.Length != 0)
				{
					int count = 0;
					// The parts are written in reverse order, each followed by its inverse
					// operator: divide by the connection, subtract the offset, then divide by the
					// factor.
					for (int i = 0; i < connLen; i++)
						convertTo[count++] = this.connection[i];
					if (connLen > 0) convertTo[count++] = new Term("/", TermType.Operator, 2);
					for (int i = 0; i < offsetLen; i++)
						convertTo[count++] = this.offset[i];
					if (offsetLen > 0) convertTo[count++] = new Term("-", TermType.Operator, 2);
					for (int i = 0; i < factorLen; i++)
						convertTo[count++] = this.factor[i];
					if (factorLen > 0) convertTo[count] = new Term("/", TermType.Operator, 2);
				}
			}
			Relations = new Dictionary<string, Entry>();
			if (ent != null)
				Relations.Add("Metric", ent);
			this.Description = description;
			this.IsBaseUnit = isBaseUnit;
			DefaultNames = new String[0];
		}

		/// <summary>
		/// An exact system name wins. When not strict, the first entry the dictionary enumerates is
		/// returned; null is returned when nothing matches.
		/// </summary>
		public Entry GetRelationByUnitSystem(string system, bool strict)
		{
			if (Relations.ContainsKey(system))
				return Relations[system];
			else if (!strict)
			{
				foreach (KeyValuePair<string, Entry> kvp in Relations)
					return kvp.Value;
			}
			return null;
		}

		public string GetDefaultName()
		{
			// The first default name wins; an empty list falls back to Text.
			if (DefaultNames.Length != 0)
				return DefaultNames[0];
			return Text;
		}

		#region Private methods
		public override string ToString()
		{
			string sTail = " (" + Description + ")";
			// The definition is appended unless the factor is null or is a single term equal to
			// the unit's own text.
			if (factor != null)
			{
				if (factor.Length != 1 || Text != factor[0].Text)
				{
					string temp = GetRelationStr();
					return Text + "=" + temp + sTail;
				}
			}
			return Text + sTail;
		}

		string GetRelationStr()
		{
			// The factor "1" and the offset "0" are skipped, and the leading '+' or '*' left by a
			// skipped earlier part is trimmed. For example, with factor "1", the text starts "+("
			// and the plus is removed.
			string temp = String.Empty;
			if (factor != null)
				if (factor.Length != 1 || factor[0].Text != "1")
					temp += TermsConverter.ToString(factor);
			if (offset != null)
				if (offset.Length != 1 || offset[0].Text != "0")
					temp += "+(" + TermsConverter.ToString(offset) + ")";
			temp = temp.TrimStart(new char[] { '+' });
			if (connection != null)
				temp += "*" + TermsConverter.ToString(connection);
			temp = temp.TrimStart(new char[] { '*' });
			return temp;
		}
		#endregion

		public string GetDetails(SessionProfile sessionProfile)
		{
            Term t = ToTerm(sessionProfile);
			// Shows the description followed by the unit name, decoded from its term text in the
			// session's format.
			return String.Format("{0} ({1})", this.Description, TermsConverter.DecodeText(t.Text));
		}


		public Term ToTerm(SessionProfile sessionProfile)
		{
			// The session's decimal symbol replaces the standard one in the name, so the term
			// matches how the user types numbers.
			return new Term(Text.Replace(GlobalProfile.DecimalSymbolStandard, sessionProfile.DecimalSymbol), TermType.Operand, 0);
		}
	}
}
