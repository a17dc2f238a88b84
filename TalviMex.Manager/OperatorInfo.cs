/*
 * Describes one operator for lists and insertion: its title serves as its display text, and its
 * description is what GetDetails returns. ToTerm wraps the symbol in an operand term whose extra
 * value is the numeric OperatorType.
 */
using System;

namespace TalviMex.Manager
{
	public class OperatorInfo : IDetailedTerm
	{
		#region Properties
		public string Title { get; }
		public string Symbol { get; }
		public string Description { get; }
		public string HotKey { set { hotKey = value; } }
		public OperatorType Type {get;}
		#endregion

		string hotKey;

		public OperatorInfo(string title, string symbol, string descrption, OperatorType type)
		{
			this.Title = title;
			this.Symbol = symbol;
			this.Description = descrption;
			this.Type = type;
		}

		public override string ToString()
		{
			return this.Title;
		}

		public Term ToTerm(SessionProfile sessionProfile)
		{
			return new Term(Symbol, TermType.Operand, (int)Type);
		}

		public string GetDetails(SessionProfile sessionProfile)
		{
			return this.Description;
		}
	}
}
