/*
 * Represents a symbolic expression as a tree of nodes. Each node holds an operator symbol,
 * function name or operand text, an optional numeric value, its child nodes, and two flags that
 * mark the node as negated or as a reciprocal. The arithmetic operators first take matrix,
 * infinity, zero, one and plain-number shortcuts, with numbers folded directly or through
 * FractionsSolver. Results that are still symbolic go to MMath and BasicRules for factoring and
 * simplification. Equality compares structure, and children of most operators are matched
 * regardless of their order. ToTerms flattens a tree into a postfix Term list, which ToString and
 * ToEntry use.
 */
using System;
using System.Collections.Generic;
using TalviMex.Manager;

namespace TalviMex.Math.Symbolic
{
	/// <summary>
	/// Sign and reciprocal are kept as the Negative and Inverse flags on a node, so -x and 1/x have
	/// the same Text, Value and Items as x. Most operators below read and flip these flags rather
	/// than building extra nodes.
	/// </summary>
	public class MItem : IPrimitive
	{
		/// <summary>
		/// Holds the number for numeric operands. The double constructor stores only the magnitude
		/// and moves the sign into Negative. Operands without a value are what GetVariablesList and
		/// ContainsVariable treat as variables.
		/// </summary>
		public double? Value { get; }

		/// <summary>
		/// Operator symbol such as "+", "*" or "^", a function name, or operand text. Text wrapped
		/// in double quotes is handled as a string operand, and a leading apostrophe marks a unit
		/// (see ContainsUnits).
		/// </summary>
		public string Text { get; }

		public TermType Type { get; }

		public int ArgsCount { get => Items.Length; }

		public MItem[] Items { get; }

		/// <summary>
		/// Returns the stored child itself, not a copy, so setting its flags through the indexer
		/// changes this tree.
		/// </summary>
		public MItem this [ int Index ]
		{
			get { return Items [ Index ]; }
		}

		public bool Negative { get; set; }

		/// <summary>
		/// True means the node stands for its reciprocal, e.g. x with Inverse set means 1/x.
		/// </summary>
		public bool Inverse { get; set; }

		public MItem ( MItem value ) : this ( value, false, false ) { }

		/// <summary>
		/// Deep copy: every child is copied recursively. MMatrix children are copied through the
		/// MMatrix constructor so they keep their type. The flags can be flipped on the copy only;
		/// copying -x with changeNegative gives x.
		/// </summary>
		public MItem ( MItem value, bool changeNegative, bool changeInverse )
        {
			Text = value.Text;
			Value = value.Value;
			Type = value.Type;
			// A fresh array keeps the copy from sharing its child array with the source.
			Items = new MItem [ value.Items.Length ];

			for ( int i = 0 ; i < value.Items.Length ; i++ )
                if ( value.Items [ i ] is MMatrix )
					Items [ i ] = new MMatrix ( value.Items [ i ] );
				else
					Items [ i ] = new MItem ( value.Items [ i ] );

			Negative = changeNegative ? !value.Negative : value.Negative;
			Inverse = changeInverse ? !value.Inverse : value.Inverse;
		}

		/// <summary>
		/// Stores the given array as is, without copying, so the caller and this node share it. The
		/// defaults build a positive, non-reciprocal operator node.
		/// </summary>
		public MItem ( MItem [ ] items, string text, double? value = null, TermType type = TermType.Operator, bool negative = false, bool inverse = false )
        {
			Text = text;
			Value = value;
			Type = type;
			Items = items;
			Negative = negative;
			Inverse = inverse;
		}

		public MItem ( double value ) : this ( value, false, false ) { }

		/// <summary>
		/// The sign of value is moved into Negative and Value keeps the magnitude. For example,
		/// -2.5 gives Value 2.5 with Negative true, and with changeNegative gives Negative false.
		/// </summary>
		public MItem ( double value, bool changeNegative, bool changeInverse )
        {
			Items = new MItem [ 0 ];
			if ( value < 0 )
            {
				Negative = true;
				value = -value;
			}
            else
				Negative = false;

			Negative = changeNegative ? !Negative : Negative;
			Value = value;
			// A new number has no earlier reciprocal flag to flip, so changeInverse sets Inverse
			// directly.
			Inverse = changeInverse ? true : false;
			Type = TermType.Operand;
			// Text is produced from the magnitude, after the sign has already been moved into
			// Negative.
			Text = MathMethods.LongNumberSystem15 ( value );
		}

		public static MItem Create ( MItem item )
        {
			return Create ( item.Items, item.Text, item.Value, item.Type, item.Negative, item.Inverse );
		}

		/// <summary>
		/// Deep-copies the children before building the node. A Mat function with more than two
		/// arguments comes back as an MMatrix, so trees built through Create keep their matrix
		/// type; Text and Value are not passed on in that case.
		/// </summary>
		public static MItem Create ( MItem [ ] items, string text, double? value, TermType type, bool negative, bool inverse )
        {
			MItem [ ] copiedItems = new MItem [ items.Length ];
			for ( int i = 0 ; i < items.Length ; i++ )
            {
                if ( items [ i ] is MMatrix )
					copiedItems [ i ] = new MMatrix ( items [ i ] );
				else
					copiedItems [ i ] = new MItem ( items [ i ] );
			}

			if ( type == TermType.Function && text == Functions.Mat
                && copiedItems.Length > 2 )
				return new MMatrix ( copiedItems, negative, inverse );

			return new MItem ( copiedItems, text, value, type, negative, inverse );
		}

		/// <summary>
		/// Lets numeric literals stand for items, as in (MItem)1, which gives a positive,
		/// non-reciprocal operand.
		/// </summary>
		public static implicit operator MItem ( double value )
		{
			return new MItem ( value );
		}

		/// <summary>
		/// Flips Negative on a deep copy and leaves c1 unchanged.
		/// </summary>
		public static MItem operator - ( MItem c1 )
		{
			return Create ( c1.Items, c1.Text, c1.Value, c1.Type, !c1.Negative, c1.Inverse );
		}

		/// <summary>
		/// Subtraction is addition of the negated second operand, so every rule of + applies to it.
		/// </summary>
		public static MItem operator - ( MItem c1, MItem c2 )
		{
			return c1 + ( -c2 );
		}

		public static MItem operator + ( MItem c1, MItem c2 )
		{
			// Matrix operands are handed to the MMatrix overloads before any scalar rule is tried.
			MMatrix matrix1 = c1 as MMatrix;
			MMatrix matrix2 = c2 as MMatrix;
			if ( matrix1 != null && matrix2 != null )
				return matrix1 + matrix2;
			else if ( matrix1 != null )
				return matrix1 + c2;
			else if  ( matrix2 != null )
				return c1 + matrix2;

            // ∞+∞ with equal signs gives a copy of the first, and opposite signs throw
            // InfiniteZero. If either is a reciprocal, neither branch returns and the general
            // rules below handle the sum.
            if ( c1.Text == "∞" && c2.Text == "∞" && c1.Type == c2.Type && c1.Type == TermType.Operand )
            {
				if ( !c1.Inverse && !c2.Inverse )
                {
					if ( c1.Negative != c2.Negative )
						throw new GeneralException ( Errors.InfiniteZero );
					else
						return new MItem ( c1 );
				}
			}
			else if ( c1.Text == "∞" && c1.Type == TermType.Operand )
            {
				// A non-reciprocal ∞ absorbs the other operand and keeps its own sign.
				if ( !c1.Inverse )
					return new MItem ( new MItem [ 0 ], "∞", null, TermType.Operand, c1.Negative, false );

				// The reciprocal of infinity is treated as zero, so the result is the other operand.
				return new MItem ( c2 );
			}
			else if ( c2.Text == "∞" && c2.Type == TermType.Operand )
            {
				if ( !c2.Inverse )
					return new MItem ( new MItem [ 0 ], "∞", null, TermType.Operand, c2.Negative, false );

				return new MItem ( c1 );
			}

			// Checks x+(-x) first, then the zero identities. Two plain numbers (reciprocals
			// excluded by IsDouble) are added by FractionsSolver on the postfix terms [c1, c2,
			// "+"] and converted back to an item.
			if ( c1.MathEqual ( -c2 ) )
				return Constants.Zero;
			else if ( c1 == Constants.Zero )
				return new MItem ( c2 );
			else if ( c2 == Constants.Zero )
				return new MItem ( c1 );
			else if ( c1.IsDouble () && c2.IsDouble () )
				return Converter.ToMItem ( FractionsSolver.Calculate ( new Term [] [] { c1.ToTerms (), c2.ToTerms (), new Term [] { new Term ( "+", TermType.Operator, 2 ) } } ).ToTerms () );

			MItem result;
            // A product or reciprocal on either side is combined over a common denominator, but
            // only when one of them really has a denominator.
            if ( c1.Text == "*" || c2.Text == "*" || c1.Inverse || c2.Inverse )
            {
				List<MItem> dl1 = c1.GetDenominatorList ();
				List<MItem> dl2 = c2.GetDenominatorList ();
                // Worked example: for a/b + c/d the lists are nl1=[a], dl1=[b], nl2=[c], dl2=[d].
                // primary becomes a·d, factor1 becomes c·b and factor2 becomes d·b, so the result
                // is (a·d + c·b)/(d·b).
                if ( dl1.Count > 0 || dl2.Count > 0 )
                {
					MItem primary = ( MItem ) 1;
					MItem factor1 = ( MItem ) 1;
					MItem factor2 = ( MItem ) 1;
					List<MItem> nl1 = c1.GetNumeratorList ();
					List<MItem> nl2 = c2.GetNumeratorList ();
					for ( int i = 0 ; i < nl1.Count ; i++ )
						primary *= nl1 [ i ];
					for ( int i = 0 ; i < dl2.Count ; i++ )
                    {
						primary *= dl2 [ i ];
						factor2 *= dl2 [ i ];
					}
					for ( int i = 0 ; i < nl2.Count ; i++ )
						factor1 *= nl2 [ i ];
					for ( int i = 0 ; i < dl1.Count ; i++ )
                    {
						factor1 *= dl1 [ i ];
						factor2 *= dl1 [ i ];
					}
					// The lists are built from children, or from an unsigned copy, so the
					// operands' own signs are missing. Each operand's Negative flag is therefore
					// reapplied to its numerator part.
					primary.Negative = c1.Negative ? !primary.Negative : primary.Negative;
					factor1.Negative = c2.Negative ? !factor1.Negative : factor1.Negative;

					return ( primary + factor1 ) / factor2;
				}
			}

			// Two sums with the same sign merge their children under the shared sign. With
			// opposite signs, each operand's sign is pushed into its children and the result is a
			// positive sum, e.g. (a+b) + -(c+d) gives a+b+(-c)+(-d).
			if ( c1.Text == "+" && c2.Text == "+" )
            {
                if ( c1.Negative == c2.Negative )
					result = Create ( ItemsAddRange ( c1.Items, c2.Items ), c1.Text, c1.Value, c1.Type, c1.Negative, c1.Inverse );
				else
                {
					int k = 0;
					MItem [ ] rItems = new MItem [ c1.Items.Length + c2.Items.Length ];
					for ( int i = 0 ; i < c1.Items.Length ; i++ )
						rItems [ k++ ] = new MItem ( c1 [ i ], c1.Negative, false );
					for ( int i = 0 ; i < c2.Items.Length ; i++ )
						rItems [ k++ ] = new MItem ( c2 [ i ], c2.Negative, false );
					result = Create ( rItems, "+", null, TermType.Operator, false, false );
				}
			}
			else if ( c1.Text == "+" )
            {
				// The non-sum is appended without its sign and is marked negative only when the
				// signs differ. For example, -(a+b) + -c gives -(a+b+c), and -(a+b) + c gives
				// -(a+b+(-c)).
				MItem mi = c2.GetItemWithOptions ( true, false );
                MItem [ ] rItems = ItemsAddRange ( c1.Items, new MItem [] { mi } );
                if (c1.Negative != c2.Negative)
					mi.Negative = true;
				result = Create ( rItems, c1.Text, c1.Value, c1.Type, c1.Negative, c1.Inverse );
			}
			else if ( c2.Text == "+" )
            {
				MItem mi = c1.GetItemWithOptions ( true, false );
				MItem [ ] rItems = ItemsAddRange ( c2.Items, new MItem [] { mi } );
				if ( c1.Negative != c2.Negative )
					mi.Negative = true;
				result = Create ( rItems, c2.Text, c2.Value, c2.Type, c2.Negative, c2.Inverse );
			}
			else
            {
                // Sums of the same one-argument lg or ln are merged: lg a + lg b gives lg(a·b), lg
                // a - lg b gives lg(a/b), and -lg a - lg b gives lg(1/(a·b)) with a positive
                // result.
                if ( !c1.Inverse && !c2.Inverse && c1.Text == c2.Text && c1.Items.Length == 1 && c2.Items.Length == 1 
					&& c1.Type == TermType.Function && c2.Type == TermType.Function )
                {
					if ( c1.Text == Functions.Lg || c1.Text == Functions.Ln )
                    {
						MItem mi;
                        if ( !c1.Negative && !c2.Negative )
							mi = c1.Items [ 0 ] * c2.Items [ 0 ];
                        else if ( !c1.Negative && c2.Negative )
							mi = c1.Items [ 0 ] / c2.Items [ 0 ];
                        else if ( c1.Negative && !c2.Negative )
							mi = c2.Items [ 0 ] / c1.Items [ 0 ];
                        else
							mi = ( ( MItem ) 1 ) / ( c2.Items [ 0 ] * c1.Items [ 0 ] );

						return Create ( new MItem [] { mi }, c1.Text, c1.Value, c1.Type, false, false );
					}
				}

				// Every remaining pair goes to MMath.Factor. All results that reach the end of the
				// method pass through MMath.Factorization.
				result = MMath.Factor ( c1, c2 );
			}

			return MMath.Factorization ( result );
		}

		public static MItem operator * ( MItem c1, MItem c2 )
		{
			// Value is compared without looking at Inverse, so any two unit-valued operands give
			// ±1, negative when exactly one is negative.
			if ( c1.Value == 1.0D && c2.Value == 1.0D )
				return new MItem ( 1.0D ) { Negative = !( c1.Negative == c2.Negative ) };

            // A reciprocal zero gives ∞ only when the other side is a non-reciprocal ∞; in every
            // other case it throws UndefinedCalculation.
            if ( ( c1.Inverse && c1.Value == 0.0D ) || ( c2.Inverse && c2.Value == 0.0D ) )
            {
                if ( !c1.Inverse && c1.Text == "∞" || !c2.Inverse && c2.Text == "∞" )
					return new MItem ( new MItem [ 0 ], "∞", null, TermType.Operand, false, false );

				throw new GeneralException ( Errors.UndefinedCalculation );
			}

			MMatrix matrix1 = c1 as MMatrix;
			MMatrix matrix2 = c2 as MMatrix;
			if ( matrix1 != null && matrix2 != null )
				return matrix1 * matrix2;
			else if ( matrix1 != null )
				return matrix1 * c2;
			else if ( matrix2 != null )
				return c1 * matrix2;

			// Multiplying by 1 copies the other side and applies the sign of the 1. ∞ and quoted
			// strings are excluded here so that the checks below can handle them or throw
			// StringText.
			if ( c1.Value == 1.0D && c2.Text != "∞" && !c2.Text.StartsWith ( "\"" ) )
				return new MItem ( c2, c1.Negative, false );

			if ( c2.Value == 1.0D && c1.Text != "∞" && !c1.Text.StartsWith ( "\"" ) )
				return new MItem ( c1, c2.Negative, false );

            // ∞·∞ gets a sign that is negative when exactly one factor is negative. (1/∞)(1/∞)
            // gives zero, and ∞·(1/∞) throws InfiniteZero.
            if ( c1.Text == "∞" && c2.Text == "∞" && c1.Type == c2.Type && c1.Type == TermType.Operand )
            {
                if ( !c1.Inverse && !c2.Inverse )
					return Create ( c1.Items, c1.Text, c1.Value, c1.Type, !( c1.Negative == c2.Negative ), false );
                else if ( c1.Inverse && c2.Inverse )
					return Constants.Zero;
                else if ( c1.Inverse != c2.Inverse )
					throw new GeneralException ( Errors.InfiniteZero );
			}
			else if ( c1.Text == "∞" && c1.Type == TermType.Operand )
            {
                // ∞·x throws for a plain zero or a string; otherwise it gives ∞ with the combined
                // sign. A reciprocal ∞ times anything gives zero.
                if ( !c1.Inverse )
                {
					if ( c2.Value == 0.0D && !c2.Inverse )
						throw new GeneralException ( Errors.InfiniteZero );
					else if ( c2.Text.StartsWith ( "\"" ) )
						throw new GeneralException ( Errors.StringText );
					else
						return new MItem ( new MItem [ 0 ], "∞", null, TermType.Operand, !( c1.Negative == c2.Negative ), false );
				}
				return Constants.Zero;
			}
			else if ( c2.Text == "∞" && c2.Type == TermType.Operand )
            {
                if ( !c2.Inverse )
                {
					if ( c1.Value == 0.0D && !c1.Inverse )
						throw new GeneralException ( Errors.InfiniteZero );
                    else if ( c1.Text.StartsWith ( "\"" ) )
						throw new GeneralException ( Errors.StringText );
					else
						return new MItem ( new MItem [ 0 ], "∞", null, TermType.Operand, !( c1.Negative == c2.Negative ), false );
				}
				return Constants.Zero;
			}

			// ad records whether the product is negative. The factors are handled as unsigned
			// copies and ad is applied near the end.
			bool ad = !( c1.Negative == c2.Negative );
			MItem item1 = c1.GetItemWithOptions ( true, false );
			MItem item2 = c2.GetItemWithOptions ( true, false );
			// Zero absorbs and one is neutral, but a string factor throws StringText in both
			// cases. The returned factor takes the combined sign.
			if ( item1 == Constants.Zero || item2 == Constants.Zero )
            {
				if ( item1.Text.StartsWith ( "\"" ) || item2.Text.StartsWith ( "\"" ) )
					throw new GeneralException ( Errors.StringText );

				return Constants.Zero;
			}
			else if ( item1 == Constants.One )
            {
                if ( item2.Text.StartsWith ( "\"" ) )
					throw new GeneralException ( Errors.StringText );

				item2.Negative = ad;
				return item2;
			}
			else if ( item2 == Constants.One )
            {
                if ( item1.Text.StartsWith ( "\"" ) )
					throw new GeneralException ( Errors.StringText );

				item1.Negative = ad;
				return item1;
			}

            // Swaps the factors so that, when exactly one of them is a reciprocal, it is item2.
            if ( item1.Inverse && !item2.Inverse )
            {
				MItem temp = item2;
				item2 = item1;
				item1 = temp;
			}

			MItem result;
			// A plain factor times a reciprocal is flattened into one product. item2's children
			// get their reciprocal flag flipped because item2's flag applied to its product as a
			// whole, e.g. a · 1/(b·c) gives *(a, 1/b, 1/c).
			if ( !item1.Inverse && item2.Inverse )
            {
				List<MItem> list;
				if ( item1.Text == "*" && item2.Text == "*" )
                {
					list = new List<MItem> ( new MItem [ item1.Items.Length + item2.Items.Length ] );
					int k = 0;
					for ( int i = 0 ; i < item1.Items.Length ; i++, k++ )
						list [ k ] = item1 [ k ];
					for ( int i = 0 ; i < item2.Items.Length ; i++, k++ )
					{
						list [ k ] = item2 [ i ];
						list [ k ].Inverse = item2.Inverse ? !list [ k ].Inverse : list [ k ].Inverse;
					}
				}
                else if ( item1.Text == "*" )
                {
					list = new List<MItem> ( new MItem [ item1.Items.Length + 1 ] );
					for ( int i = 0 ; i < item1.Items.Length ; i++ )
						list [ i ] = item1 [ i ];
					list [ list.Count - 1 ] = item2;
				}
                else if ( item2.Text == "*" )
                {
					list = new List<MItem> ( new MItem [ item2.Items.Length + 1 ] );
					list [ 0 ] = item1;
					for ( int i = 1 ; i < list.Count ; i++ )
                    {
						list [ i ] = item2 [ i - 1 ];
						list [ i ].Inverse = item2.Inverse ? !list [ i ].Inverse : list [ i ].Inverse;
					}
				}
                else
                    list = new List<MItem> { item1, item2 };

                // A plain number times the reciprocal of a number is handed to FractionsSolver as
                // a product, so the result stays a fraction instead of a rounded double.
                if ( item1.IsDouble () && item2.GetItemWithOptions ( false, true ).IsDouble () )
					result = Converter.ToMItem ( FractionsSolver.Calculate ( new Term [] [] { item1.ToTerms (), item2.ToTerms (), new Term [] { new Term ( "*", TermType.Operator, 2 ) } } ).ToTerms () );
				else
					result = Create ( list.ToArray (), "*", null, TermType.Operator, false, false );
			}
			else if ( !item1.Inverse && !item2.Inverse )
            {
				// Two plain numbers are multiplied as signed doubles and returned at once, so ad
				// is not applied again. If the product overflows to infinity, the code falls
				// through to a symbolic product.
				if ( item1.IsDouble () && item2.IsDouble () )
                {
					double d1 = c1.ToDouble ();
					double d2 = c2.ToDouble ();
					if ( !double.IsInfinity ( d1 * d2 ) )
						return new MItem ( d1 * d2 );
				}

				// Product operands are flattened, so their children join a single "*" node instead
				// of nesting.
				if ( item1.Text == "*" && item2.Text == "*" )
					result = Create ( ItemsAddRange ( item1.Items, item2.Items ), item1.Text, item1.Value, item1.Type, item1.Negative, item1.Inverse );
				else if ( item1.Text == "*" )
					result = Create ( ItemsAddRange ( item1.Items, new MItem [] { item2 } ), item1.Text, item1.Value, item1.Type, item1.Negative, item1.Inverse );
				else if ( item2.Text == "*" )
					result = Create ( ItemsAddRange ( item2.Items, new MItem [] { item1 } ), item2.Text, item2.Value, item2.Type, item2.Negative, item2.Inverse );
				else
					result = Create ( new MItem [] { item1, item2 }, "*", null, TermType.Operator, false, false );

				result = MMath.NumberSimplifierAfter ( result );
			}
			else if ( item1.Inverse && item2.Inverse )
            {
				result = item1.GetItemWithOptions ( false, true ) * item2.GetItemWithOptions ( false, true );
				result.Inverse = !result.Inverse;
			}
			else
				result = Create ( new MItem [] { item1, item2 }, "*", null, TermType.Operator, false, false );

			if ( ad )
				result.Negative = !result.Negative;

			// Every path that reaches this line gets the combined sign and then goes through
			// MMath.PowerSimp.
			return MMath.PowerSimp ( result );
		}

		/// <summary>
		/// Division is multiplication by a copy of c2 with its reciprocal flag flipped. The
		/// shortcuts come first: ÷1 keeps c1 with c2's sign, 0÷x gives 0 (0÷0 throws), and x÷x
		/// gives 1.
		/// </summary>
		public static MItem operator / ( MItem c1, MItem c2 )
		{
			if ( c2.Value == 1 )
            {
				MItem mi = Create ( c1 );
				if ( c2.Negative )
					mi.Negative = !mi.Negative;
				return mi;
			}
            if ( c1.Value == 0 )
            {
				if ( c2.Value == 0 && !c2.Inverse )
					throw new GeneralException ( Errors.UndefinedCalculation );
				return Constants.ZeroCopy;
			}
			if ( c1.MathEqual ( c2 ) )
			{
				return Constants.OneCopy;
			}

			// Flipping Inverse on a copy turns c2 into its reciprocal. c2's sign stays on the
			// copy, and multiplication combines it with c1's sign.
			MItem mi2 = Create ( c2.Items, c2.Text, c2.Value, c2.Type, c2.Negative, !c2.Inverse );
			MItem ret = c1 * mi2;
			return ret;
		}

		public static MItem operator ^ ( MItem c1, MItem c2 )
		{
			// A matrix base with a non-matrix exponent is handled by the MMatrix power.
			if ( c1 is MMatrix && !( c2 is MMatrix ) )
            {
				return ( ( MMatrix ) c1 ) ^ c2;
			}

			MItem result;
            // Only a positive 1 is caught here, so (-1)^n continues to the rules below.
            if ( c1.Value == 1.0D && !c1.Negative )
				return Constants.OneCopy;

			// With an ∞ exponent, a zero base gives 0 for plain ∞ and ∞ for a reciprocal ∞. Any
			// other base gives ∞ for +∞ and 0 for -∞ or a reciprocal ∞.
			if ( c2.Text == "∞" && c2.Type == TermType.Operand )
            {
                if (c1 == Constants.Zero)
                {
                    if (!c2.Inverse)
                        return Constants.ZeroCopy;
                    else
                        return new MItem(new MItem[0], "∞", null, TermType.Operand, false, false);
                }
				if ( !c2.Inverse )
                {
					if ( !c2.Negative )
						return new MItem ( new MItem [ 0 ], "∞", null, TermType.Operand, false, false );

					return Constants.ZeroCopy;
				}

				return Constants.ZeroCopy;
			}
			else if ( c1.Text == "∞" && c1.Type == TermType.Operand )
            {
				if ( c2 == Constants.Zero )
					throw new GeneralException ( Errors.InfiniteZero );
				else if ( c2.Negative )
					return Constants.Zero;

				return new MItem ( c1 );
			}

			// Applies x^0 = 1 (with 0^0 throwing), 0^x = 0 and x^1 = x. A negative exponent
			// becomes 1/(x^|e|) through the division operator.
			if ( c2 == Constants.Zero )
            {
				if ( c1 == Constants.Zero )
					throw new GeneralException ( Errors.InfiniteZero );

				return ( MItem ) 1;
			}
			if ( c1 == Constants.Zero )
				return Constants.ZeroCopy;
			if ( c2 == Constants.One )
				return new MItem ( c1 );
			if ( c2.Negative )
				return Constants.One / ( c1 ^ c2.GetItemWithOptions ( true, false ) );

			// Two plain numbers are folded with Math.Pow when the result is finite and defined,
			// e.g. 2^10 gives 1024. A reciprocal numeric base is raised without its flag and the
			// result is marked reciprocal, so (1/2)^3 gives 8 with Inverse, meaning 1/8.
			if ( c1.IsDouble () && c2.IsDouble () )
            {
				double d = System.Math.Pow ( c1.ToDouble (), c2.ToDouble () );
				if ( !double.IsInfinity ( d ) && !double.IsNaN ( d ) )
					return new MItem ( d );
			}
			else if ( c1.GetItemWithOptions ( false, true ).IsDouble () && c2.IsDouble () )
            {
				double d = System.Math.Pow ( c1.GetItemWithOptions ( false, true ).ToDouble (), c2.ToDouble () );
				if ( !double.IsNaN ( d ) )
					return new MItem ( d, false, true );
			}

			// Integer powers of i follow the cycle of four. Even n gives 1 when n/2 is even (i^4)
			// and -1 otherwise (i^6). Odd n gives i, negated when (n+1)/2 is even, e.g. i^3 gives
			// -i; the base's sign and reciprocal flag each flip that sign once more.
			if ( c1.Type == TermType.Operand && c1.Text == "i" && c2.IsDouble () )
            {
				double d = c2.ToDouble ();
				if ( d == ( int ) d )
                {
					if ( d % 2 == 0 )
                    {
						if ( ( d / 2 % 2 ) == 0 )
							return ( MItem ) 1;

                        return ( MItem ) ( -1 );
					}

                    return new MItem ( new MItem [ 0 ], "i", null, TermType.Operand, ( ( ( d + 1 ) / 2 % 2 ) == 0 ) != ( c1.Negative != c1.Inverse ), false );
				}
			}
			else if ( c1.Text == "^" && !c1.Negative )
            {
                bool b1 = GlobalProfile.IsBuiltInVariable ( c1 [ 0 ] ) && !c1 [ 0 ].Negative;
				bool b2 = b1 ? b1 : c1 [ 0 ].Text [ 0 ] == '\'' && !c1 [ 0 ].Negative;
				bool b3 = b2 ? b2 : c1 [ 0 ].IsDouble () && !c1 [ 0 ].Negative;
                if (b3 ? b3 : (c1 [ 1 ].Inverse == c2.Inverse
                    && c1 [ 1 ].GetItemWithOptions ( false, true ).IsDouble ()
                    && c2.GetItemWithOptions ( false, true ).IsDouble ()))
                {
					MItem r1 = c1 [ 0 ] ^ ( c1 [ 1 ] * c2 );
					if ( c1.Inverse )
						r1.Inverse = !r1.Inverse;

					return r1;
				}
			}
			else if ( c1.Text == "*" )
            {
				bool avar2 = MMatrix.CheckForVar ( c2 );
				bool aint2 = c2.IsDouble () && c2.ToDouble () == ( int ) c2.ToDouble ();
				bool varIsInt = !avar2 && aint2;

				MItem b = new MItem ( c1 );
                // The product's negative sign is moved onto the first negative numeric factor, or
                // onto the last factor if there is none. That factor is then raised to the power
                // along with the others.
                if ( b.Negative )
                {
					b.Negative = false;
					for ( int i = 0 ; i < b.Items.Length ; i++ )
                    {
						if ( b [ i ].IsDouble () && b [ i ].Negative
                            || i == b.Items.Length - 1 )
                        {
							b [ i ].Negative = !b [ i ].Negative;
							break;
						}
					}
				}

				List<MItem> aItems = new List<MItem> ();
				List<MItem> vItems = new List<MItem> ();
				bool b1 = false;
				// If raising any factor throws, except InterruptCalculationException, nothing is
				// distributed and the generic power node below is built instead.
				try
                {
					for ( int i = 0 ; i < b.Items.Length ; i++ )
                    {
						if ( varIsInt
                            || !MMatrix.CheckForVar ( b [ i ] )
                            || ( b [ i ].IsDouble () && !b [ i ].Negative ) )
                        {
							aItems.Add ( b [ i ] ^ c2 );
							b1 = true;
						}
                        else
							vItems.Add ( b [ i ] );
					}
				}
                catch ( InterruptCalculationException )
                {
					throw;
				}
                catch
                {
					b1 = false;
				}

                if ( b1 )
                {
					// For example, (2·x)^y gives *(2^y, x^y): 2 is raised on its own, and x is a
					// variable under a variable exponent.
					if ( vItems.Count > 1 )
						aItems.Add ( new MItem ( new MItem [] { new MItem ( vItems.ToArray (), "*", null, TermType.Operator, false, false ), c2 }, "^", null, TermType.Operator, false, false ) );
					else if ( vItems.Count > 0 )
						aItems.Add ( new MItem ( new MItem [] { vItems [ 0 ], c2 }, "^", null, TermType.Operator, false, false ) );

					return new MItem ( aItems.ToArray (), b.Text, b.Value, b.Type, b.Negative, b.Inverse );
				}
			}

			result = Create ( new MItem [] { c1, c2 }, "^", null, TermType.Operator, false, false );

			// The reciprocal moves from the base to the whole power, so (1/a)^b becomes 1/(a^b).
			// Create copied c1, so flipping result.Items[0] leaves c1 unchanged.
			if ( c1.Inverse )
            {
				result.Items [ 0 ].Inverse = !result.Items [ 0 ].Inverse;
				result.Inverse = !result.Inverse;
			}

			// A negative base with an integer exponent has its sign removed, and the result is
			// negative only for an odd exponent, e.g. (-x)^3 gives -(x^3).
			if ( c1.Negative && c2.IsDouble () && c2.ToDouble () % 1 == 0 )
            {
				result [ 0 ].Negative = false;
                if ( c2.ToDouble () % 2 != 0 )
					result.Negative = true;
            }
            else if ( result.Text == "^" )
            {
				// A non-numeric exponent, or a positive base, goes through BasicRules.ComposeExp
				// on a fresh copy.
				result = MItem.Create ( result );
				result = BasicRules.ComposeExp ( result );
			}

			return result;
		}

		public static bool operator == ( MItem c1, MItem c2 )
		{
			// Sign and reciprocal flags both count; Equal also handles null and same-reference
			// operands.
			return MItem.Equal ( c1, c2, false, false );
		}

		public static bool operator != ( MItem c1, MItem c2 )
		{
			return !( c1 == c2 );
		}

		/// <summary>
		/// Text, Value, sign and child count must match. Reciprocal flags may differ only on
		/// products, and then each child must match with its flag reversed, so 1/(a·b) equals
		/// (1/a)·(1/b).
		/// </summary>
		public bool MathEqual(MItem value)
		{
			if ( this.Text != value.Text || this.Value != value.Value )
				return false;

			int length = this.Items.Length;
            bool isMultiplicationAndInverse = this.Inverse != value.Inverse;
            if ( this.Negative != value.Negative || ( isMultiplicationAndInverse && this.Text != "*" ) || length != value.Items.Length )
				return false;

            if ( length == 0 )
                return true;

            // Operators other than "†" compare their children as a multiset. Each child is paired
            // with one unused equal child of value, so a+b equals b+a, and any unpaired child
            // means the items are not equal.
            if ( this.Type == TermType.Operator && this.Text != "†" )
            {
				int [] indexes1 = new int [ length ];
				int [] indexes2 = new int [ length ];
				for ( int i = 0 ; i < length ; i++ )
					for ( int j = 0 ; j < length ; j++ )
						if ( indexes1 [ i ] != -1 && indexes2 [ j ] != -1
                            && ( !isMultiplicationAndInverse ? this [ i ] == value [ j ]
                                : this [ i ].Inverse != value [ j ].Inverse && Equal ( this [ i ], value [ j ], false, true ) ) )
                        {
							indexes1 [ i ] = -1;
							indexes2 [ j ] = -1;
						}

                for ( int i = 0 ; i < length ; i++ )
                    if ( indexes1 [ i ] != -1 || indexes2 [ i ] != -1 )
						return false;
            }
            else
                for ( int i = length - 1 ; i >= 0 ; i-- )
                    if ( this.Items [ i ] != value.Items [ i ] )
						return false;

			return true;
		}

		/// <summary>
		/// When unInversed is false, the reciprocal flags must match. Two zero values are equal
		/// whatever their signs, and when unSigned is false the signs must match. Children are
		/// compared in order, and the first mismatch hands over to MathEqual for an
		/// order-independent comparison.
		/// </summary>
		internal static bool Equal ( MItem c1, MItem c2, bool unSigned, bool unInversed )
		{
			if ( ReferenceEquals ( c1, c2 ) )
				return true;

            if ( ReferenceEquals ( c1, null ) || ReferenceEquals ( c2, null ) )
				return false;

			if ( !unInversed && c1.Inverse != c2.Inverse )
				return false;

            if ( c1.Value == 0 && c2.Value == 0 )
				return true;

			if ( !unSigned && c1.Negative != c2.Negative )
				return false;

			if ( c1.Items.Length != c2.Items.Length || c1.Value != c2.Value || c1.Text != c2.Text || c1.Type != c2.Type )
				return false;

			for ( int i = c1.Items.Length - 1 ; i >= 0 ; i-- )
				if ( c1.Items [ i ] != c2.Items [ i ] )
					return c1.MathEqual ( c2 );

			return true;
		}

		public override bool Equals ( object obj )
		{
			return this == ( MItem ) obj;
		}

		public override int GetHashCode ()
		{
			return base.GetHashCode ();
		}

		/// <summary>
		/// Concatenates the two arrays; the elements are shared, not copied.
		/// </summary>
		internal static MItem [] ItemsAddRange ( MItem [] items1, MItem [] items2 )
		{
			MItem [] items = new MItem [ items1.Length + items2.Length ];

			int a;
			int i = 0;
			for ( a = 0 ; a < items1.Length ; a++ )
				items [ i++ ] = items1 [ a ];
			for ( a = 0 ; a < items2.Length ; a++ )
				items [ i++ ] = items2 [ a ];

			return items;
		}

		/// <summary>
		/// Replaces the element at index with all of items2, e.g. [a,b,c] with [x,y] at index 1
		/// gives [a,x,y,c].
		/// </summary>
		internal static MItem [] ItemsInsertInsteadOf ( MItem [] items1, MItem [] items2, int index )
		{
			MItem [] result = new MItem [ items1.Length + items2.Length - 1 ];

			int i;
			int j = 0;
			for ( i = 0 ; i < index ; i++ )
				result [ j++ ] = items1 [ i ];

			for ( i = 0 ; i < items2.Length ; i++ )
				result [ j++ ] = items2 [ i ];

			for ( i = index + 1 ; i < items1.Length ; i++ )
				result [ j++ ] = items1 [ i ];

			return result;
		}

		/// <summary>
		/// Removes countNo elements starting at index: once j reaches index, reads skip ahead by
		/// countNo. For example, [a,b,c,d] with index 1 and count 2 gives [a,d], and with index 2
		/// it gives [a,b].
		/// </summary>
		internal static MItem [] ItemsRemoveRange ( MItem [] items, int index, int countNo )
		{
			MItem [] result = new MItem [ items.Length - countNo ];

			int k = 0;
			for ( int j = 0 ; j < result.Length ; j++ )
            {
                if ( j == index )
                    k = countNo;

				result [ j ] = items [ j + k ];
			}

			return result;
		}

		/// <summary>
		/// For a product, returns the children whose reciprocal flag matches the product's, without
		/// their flags but keeping their signs. Any other node that is not reciprocal gives an
		/// unsigned copy of itself, and a reciprocal one gives an empty list.
		/// </summary>
		public List<MItem> GetNumeratorList ()
		{
			List<MItem> result = new List<MItem> ( this.Items.Length );
			bool inversed = this.Inverse;
			if ( this.Text == "*" )
            {
                for ( int i = 0 ; i < this.Items.Length ; i++ )
					if ( this.Items [ i ].Inverse == inversed )
						result.Add ( this.Items [ i ].GetItemWithOptions ( false, true ) );
            }
            else if ( !inversed )
            {
				result.Add ( this.GetItemWithOptions ( true, false ) );
			}

			return result;
		}

		/// <summary>
		/// This is the mirror of GetNumeratorList. For 1/x the numerator list is empty and the
		/// denominator list is [x], so the + operator starts the numerator from 1.
		/// </summary>
		public List<MItem> GetDenominatorList ()
		{
			List<MItem> result = new List<MItem> ( this.Items.Length );
			bool inversed = this.Inverse;
			if ( this.Text == "*" )
            {
                for ( int i = 0 ; i < this.Items.Length ; i++ )
					if ( this.Items [ i ].Inverse == !inversed )
						result.Add ( this.Items [ i ].GetItemWithOptions ( false, true ) );
            }
            else if ( inversed )
            {
				result.Add ( this.GetItemWithOptions ( true, true ) );
			}

			return result;
		}

		/// <summary>
		/// Appends every operand without a value, depth first, visiting children from last to
		/// first. Duplicates are kept.
		/// </summary>
		public void GetVariablesList ( ref List<MItem> variables )
		{
			if ( Type == TermType.Operand && !Value.HasValue )
				variables.Add ( this );

			for ( int i = this.Items.Length - 1 ; i >= 0 ; i-- )
				Items [ i ].GetVariablesList ( ref variables );
		}

		/// <summary>
		/// Deep copy through Create, with the sign cleared when unSigned is set and the reciprocal
		/// flag cleared when unInversed is set.
		/// </summary>
		public MItem GetItemWithOptions ( bool unSigned, bool unInversed )
		{
			return MItem.Create ( this.Items, this.Text, this.Value, this.Type, !unSigned && this.Negative, !unInversed && this.Inverse );
		}

		public virtual bool IsDouble ()
		{
            // A plain number has a value and is not a reciprocal; a negative sign is allowed.
            return !Inverse && Value.HasValue;
		}

        public virtual double ToDouble ()
        {
			// Reading Value.Value throws InvalidOperationException for a node without a value, so
			// callers check IsDouble first.
			double val = Value.Value;
			
            if ( Negative )
				val = -val;

			return val;
		}

		public bool ContainsSymbolicEntries ()
		{
            // A function counts as symbolic unless it is Sys with more than two arguments; in that
            // case only its arguments are checked.
            if (Type == TermType.Function && ( ArgsCount <= 2 || Text != Functions.Sys ))
				return true;

            if ( this.Type == TermType.Operand )
            {
                // Units, quoted strings and the constants e, π, i and ∞ are not symbolic, while
                // any other operand without a value is. Numbers fall through to the child check.
                if ( Text.StartsWith ( "'" ) )
                    return false;

                if ( Text.StartsWith ( "\"" ) && Text.EndsWith ("\"") )
                    return false;

                if ( Text == "e" || Text == "π" || Text == "i" || Text == "∞" )
                    return false;

				if ( !Value.HasValue )
					return true;
			}

			for ( int i = Items.Length - 1; i >= 0 ; i-- )
				if ( Items [ i ].ContainsSymbolicEntries () )
					return true;

			return false;
		}

		public bool ContainsVariable ()
		{
			// Every operand without a value counts, including ∞, which the operators here build
			// without a value.
			if ( Type == TermType.Operand && !Value.HasValue )
				return true;

			for ( int i = Items.Length - 1 ; i >= 0 ; i-- )
				if ( Items [ i ].ContainsVariable () )
					return true;

			return false;
		}

		public bool ContainsVariable ( List<MItem> variables )
		{
			if ( this.Type == TermType.Operand && !Value.HasValue )
            {
                // Variables are matched by type, value and text, not by reference, so separately
                // built copies match.
                for ( int i = variables.Count - 1 ; i >= 0 ; i-- )
					if ( this.Type == variables [ i ].Type
                        && Value == variables [ i ].Value
                        && this.Text == variables [ i ].Text )
						return true;
			}

            for ( int i = Items.Length - 1 ; i >= 0 ; i-- )
				if ( Items [ i ].ContainsVariable ( variables ) )
					return true;

			return false;
		}

		public bool ContainsUnits ()
		{
            if ( Type == TermType.Operand && Text.StartsWith ( "'" ) )
                return true;

			for ( int i = Items.Length - 1 ; i >= 0 ; i-- )
				if ( Items [ i ].ContainsUnits () )
					return true;

			return false;
		}

		public override string ToString ()
		{
			return TermsConverter.ToString ( this.ToTermsList () );
		}

		public Entry ToEntry ()
		{
			return Entry.Create ( this.ToTermsList () );
		}

		public Term [] ToTerms ()
		{
			return this.ToTermsList ().ToArray ();
		}

		public List<Term> ToTermsList ()
		{
			List<Term> terms = new List<Term> ();
			ToTerms ( terms, false, false );
			return terms;
		}

		/// <summary>
		/// Emits the tree in postfix order. nonInv and nonNeg suppress this node's own reciprocal
		/// or sign when the caller has already accounted for it.
		/// </summary>
		private void ToTerms ( List<Term> terms, bool nonInv, bool nonNeg )
		{
			bool inversed = !nonInv ? this.Inverse : false;
			bool negative = !nonNeg ? this.Negative : false;
			if ( this.Text == "*" )
            {
				// A product emits the factors whose flag matches its own, joined by "*" (or "1" if
				// there are none), then the other factors joined by "*" and a final "/". For
				// example, *(a, 1/b, c) gives a c * b /, and a reciprocal *(a, b) gives 1 a b * /.
				int k = 0;
				for ( int i = 0 ; i < this.Items.Length ; i++ )
                {
					if ( inversed == this.Items [ i ].Inverse )
                    {
						this.Items [ i ].ToTerms ( terms, true, false );
						k++;
					}

					if ( k == 2 )
                    {
						terms.Add ( new Term ( this.Text, TermType.Operator, 2 ) );
						k--;
					}
				}

				if ( k == 0 )
					terms.Add ( new Term ( "1", TermType.Operand, 0 ) );

				k = 0;
				for ( int i = 0 ; i < this.Items.Length ; i++ )
                {
					if ( inversed != this.Items [ i ].Inverse )
                    {
						this.Items [ i ].ToTerms ( terms, true, false );
						k++;
					}

					if ( k == 2 )
                    {
						terms.Add ( new Term ( this.Text, TermType.Operator, 2 ) );
						k--;
					}
				}

				if ( k > 0 )
					terms.Add ( new Term ( "/", TermType.Operator, 2 ) );
			}
			else
            {
				// A reciprocal non-product is wrapped as 1 x /, except for the text "1" itself.
				if ( inversed && this.Text != "1" )
					terms.Add ( new Term ( "1", TermType.Operand, 0 ) );

				// In a sum, the first child keeps its sign; each later child is emitted unsigned
				// and followed by "-" or "+" according to its sign, so a + (-b) gives a b -.
				if ( this.Items.Length > 1 && this.Text == "+" )
                {
					this.Items [ 0 ].ToTerms ( terms, false, false );
					for ( int i = 1 ; i < this.Items.Length ; i++ )
                    {
						this.Items [ i ].ToTerms ( terms, false, true );
						terms.Add ( new Term ( this.Items [ i ].Negative ? "-" : "+", TermType.Operator, 2 ) );
					}
				}
                else
                {
					foreach ( var item in this.Items )
						item.ToTerms ( terms, false, false );

					if ( this.Value.HasValue )
						terms.AddRange ( FractionsSolver.ToTerms ( this.Value.Value, nonInv && this.Inverse ) );
					else
                    {
						// Quoted strings are kept exactly as written; any other text has its
						// decimal symbol converted to the standard one.
						string text = this.Text.StartsWith ( "\"" ) && this.Text.EndsWith ( "\"" ) ? this.Text
							: this.Text.Replace ( GlobalProfile.DecimalSymbolSystem, GlobalProfile.DecimalSymbolStandard );
						terms.Add ( new Term ( text, this.Type, this.Items.Length ) );
					}
				}

				if ( inversed && this.Text != "1" )
					terms.Add ( new Term ( "/", TermType.Operator, 2 ) );
			}

			// The sign is a unary "-" after the whole subtree, and it is left out for the text
			// "0".
			if ( negative && this.Text != "0" )
				terms.Add ( new Term ( "-", TermType.Operator, 1 ) );
		}
	}
}
