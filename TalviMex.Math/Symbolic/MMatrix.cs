using System.Collections.Generic;
using TalviMex.Manager;

namespace TalviMex.Math.Symbolic
{
	/// <summary>
	/// A mat function node: the elements row by row, followed by the row and column counts. The
	/// Negative flag negates the whole matrix and the Inverse flag stands for its inverse; the
	/// operations below work those flags into the elements before they compute.
	/// </summary>
	public class MMatrix : MItem
	{
		/// <summary>
		/// Deep copy, flags included.
		/// </summary>
		public MMatrix ( MItem value ) : base ( value ) { }

		/// <summary>
		/// items ends with the row and column counts and is taken without copying.
		/// </summary>
		public MMatrix ( MItem [ ] items, bool negative, bool inverse )
			: base ( items, Functions.Mat, null, TermType.Function, negative, inverse ) { }

		/// <summary>
		/// A rows x cols matrix of zeros, for the caller to fill.
		/// </summary>
		public MMatrix ( bool negative, bool inverse, int rows, int cols )
			: this ( ZeroItems ( rows, cols ), negative, inverse ) { }

		private static MItem [ ] ZeroItems ( int rows, int cols )
		{
			MItem [ ] items = new MItem [ rows * cols + 2 ];
			for ( int i = 0 ; i < rows * cols ; i++ )
				items [ i ] = Constants.ZeroCopy;
			items [ rows * cols ] = rows;
			items [ rows * cols + 1 ] = cols;
			return items;
		}

		public int Rows
		{
			get { return ( int ) Items [ Items.Length - 2 ].ToDouble (); }
		}

		public int Cols
		{
			get { return ( int ) Items [ Items.Length - 1 ].ToDouble (); }
		}

		/// <summary>
		/// Zero-based; the element itself is returned, not a copy, and the matrix flags are not
		/// applied to it.
		/// </summary>
		public MItem this [ int row, int col ]
		{
			get { return Items [ col + row * Cols ]; }
			set { Items [ col + row * Cols ] = value; }
		}

		/// <summary>
		/// Dimension 0 gives the rows, 1 the columns.
		/// </summary>
		public int GetLength ( int dimension )
		{
			return dimension == 0 ? Rows : Cols;
		}

		/// <summary>
		/// True when the item holds a variable: an operand without a value other than π, e, i, ∞,
		/// a unit or a string. Such an item may stand for a matrix, so products of two of them
		/// keep their order.
		/// </summary>
		public static bool CheckForVar ( MItem item )
		{
			if ( item.Type == TermType.Operand && !item.Value.HasValue && !GlobalProfile.IsBuiltInVariable ( item )
				&& item.Text != Constants.Infinity && !item.Text.StartsWith ( "'" ) && !item.Text.StartsWith ( "\"" ) )
				return true;

			for ( int i = item.Items.Length - 1 ; i >= 0 ; i-- )
				if ( CheckForVar ( item.Items [ i ] ) )
					return true;

			return false;
		}

		/// <summary>
		/// The same matrix without flags: copied elements, negated for Negative, and inverted for
		/// Inverse.
		/// </summary>
		private MMatrix Plain ()
		{
			MMatrix result = new MMatrix ( false, false, Rows, Cols );
			for ( int i = 0 ; i < Rows ; i++ )
				for ( int j = 0 ; j < Cols ; j++ )
					result [ i, j ] = Negative ? -this [ i, j ] : MItem.Create ( this [ i, j ] );

			if ( Inverse )
				result = result.Inverted ();

			return result;
		}

		/// <summary>
		/// The inverse of a matrix without flags: the transposed cofactors over the determinant. A
		/// zero determinant fails in the division.
		/// </summary>
		private MMatrix Inverted ()
		{
			CheckSquare ();
			MItem factor = Constants.One / Determinant ();
			MMatrix result = new MMatrix ( false, false, Rows, Cols );
			for ( int i = 0 ; i < Rows ; i++ )
				for ( int j = 0 ; j < Cols ; j++ )
					result [ i, j ] = Alg ( j + 1, i + 1 ) * factor;

			return result;
		}

		private void CheckSquare ()
		{
			if ( Rows != Cols )
				throw new GeneralException ( Errors.MatrixFormat );
		}

		private void CheckIndex ( int row, int col )
		{
			if ( row < 1 || row > Rows || col < 1 || col > Cols )
				throw new GeneralException ( Errors.WrongIndex );
		}

		private static MMatrix Identity ( int order )
		{
			MMatrix result = new MMatrix ( false, false, order, order );
			for ( int i = 0 ; i < order ; i++ )
				result [ i, i ] = Constants.OneCopy;

			return result;
		}

		/// <summary>
		/// Laplace expansion along the first of the given rows, over the given columns. Zero
		/// elements are skipped.
		/// </summary>
		private static MItem Determinant ( MMatrix matrix, List<int> rows, List<int> cols )
		{
			if ( rows.Count == 0 )
				return Constants.OneCopy;
			if ( rows.Count == 1 )
				return MItem.Create ( matrix [ rows [ 0 ], cols [ 0 ] ] );

			WorkingThread.Verify ( true );
			MItem result = Constants.ZeroCopy;
			List<int> subRows = rows.GetRange ( 1, rows.Count - 1 );
			for ( int j = 0 ; j < cols.Count ; j++ )
			{
				MItem element = matrix [ rows [ 0 ], cols [ j ] ];
				if ( element == Constants.Zero )
					continue;

				List<int> subCols = new List<int> ( cols );
				subCols.RemoveAt ( j );
				MItem term = element * Determinant ( matrix, subRows, subCols );
				result = j % 2 == 0 ? result + term : result - term;
			}

			return result;
		}

		private static List<int> Range ( int count, int skip )
		{
			List<int> result = new List<int> ( count );
			for ( int i = 0 ; i < count ; i++ )
				if ( i != skip )
					result.Add ( i );

			return result;
		}

		public MItem Determinant ()
		{
			MMatrix matrix = Plain ();
			matrix.CheckSquare ();
			return Determinant ( matrix, Range ( matrix.Rows, -1 ), Range ( matrix.Cols, -1 ) );
		}

		/// <summary>
		/// Row rank by Gaussian elimination. An element counts as zero only when it reduces to
		/// zero, so symbolic elements give the rank for general values of their variables.
		/// </summary>
		public MItem Rank ()
		{
			MMatrix matrix = Plain ();
			int rows = matrix.Rows;
			int cols = matrix.Cols;
			MItem [ , ] a = new MItem [ rows, cols ];
			for ( int i = 0 ; i < rows ; i++ )
				for ( int j = 0 ; j < cols ; j++ )
					a [ i, j ] = matrix [ i, j ];

			int rank = 0;
			for ( int col = 0 ; col < cols && rank < rows ; col++ )
			{
				WorkingThread.Verify ( true );
				int pivot = rank;
				while ( pivot < rows && a [ pivot, col ] == Constants.Zero )
					pivot++;
				if ( pivot == rows )
					continue;

				for ( int j = col ; j < cols ; j++ )
				{
					MItem temp = a [ rank, j ];
					a [ rank, j ] = a [ pivot, j ];
					a [ pivot, j ] = temp;
				}

				for ( int i = rank + 1 ; i < rows ; i++ )
				{
					if ( a [ i, col ] == Constants.Zero )
						continue;

					MItem factor = a [ i, col ] / a [ rank, col ];
					for ( int j = col ; j < cols ; j++ )
						a [ i, j ] = a [ i, j ] - factor * a [ rank, j ];
				}
				rank++;
			}

			return ( MItem ) rank;
		}

		public MItem Trace ()
		{
			MMatrix matrix = Plain ();
			matrix.CheckSquare ();
			MItem result = Constants.ZeroCopy;
			for ( int i = 0 ; i < matrix.Rows ; i++ )
				result = result + matrix [ i, i ];

			return result;
		}

		/// <summary>
		/// The flags carry over, since negation and inversion commute with transposition.
		/// </summary>
		public MMatrix Transpose ()
		{
			MMatrix result = new MMatrix ( Negative, Inverse, Cols, Rows );
			for ( int i = 0 ; i < Rows ; i++ )
				for ( int j = 0 ; j < Cols ; j++ )
					result [ j, i ] = MItem.Create ( this [ i, j ] );

			return result;
		}

		/// <summary>
		/// The matrix without the given row and column, both counted from 1.
		/// </summary>
		public MMatrix VMinor ( int row, int col )
		{
			MMatrix matrix = Plain ();
			matrix.CheckIndex ( row, col );
			if ( matrix.Rows < 2 || matrix.Cols < 2 )
				throw new GeneralException ( Errors.MatrixFormat );

			MMatrix result = new MMatrix ( false, false, matrix.Rows - 1, matrix.Cols - 1 );
			List<int> rows = Range ( matrix.Rows, row - 1 );
			List<int> cols = Range ( matrix.Cols, col - 1 );
			for ( int i = 0 ; i < rows.Count ; i++ )
				for ( int j = 0 ; j < cols.Count ; j++ )
					result [ i, j ] = matrix [ rows [ i ], cols [ j ] ];

			return result;
		}

		/// <summary>
		/// The determinant of the matrix without the given row and column, both counted from 1.
		/// </summary>
		public MItem Minor ( int row, int col )
		{
			MMatrix matrix = Plain ();
			matrix.CheckSquare ();
			matrix.CheckIndex ( row, col );
			return Determinant ( matrix, Range ( matrix.Rows, row - 1 ), Range ( matrix.Cols, col - 1 ) );
		}

		/// <summary>
		/// The cofactor: the minor, negated when row + col is odd.
		/// </summary>
		public MItem Alg ( int row, int col )
		{
			MItem minor = Minor ( row, col );
			return ( row + col ) % 2 == 0 ? minor : -minor;
		}

		/// <summary>
		/// The cross product of two three-element vectors, shaped as this one.
		/// </summary>
		public MMatrix VMultiplication ( MMatrix value )
		{
			MMatrix a = Plain ();
			MMatrix b = value.Plain ();
			if ( a.Items.Length != 5 || b.Items.Length != 5 || ( a.Rows != 1 && a.Cols != 1 ) || ( b.Rows != 1 && b.Cols != 1 ) )
				throw new GeneralException ( Errors.ErrArgumentMustBeVector );

			MMatrix result = new MMatrix ( false, false, a.Rows, a.Cols );
			for ( int i = 0 ; i < 3 ; i++ )
			{
				int j = ( i + 1 ) % 3;
				int k = ( i + 2 ) % 3;
				result.Items [ i ] = a.Items [ j ] * b.Items [ k ] - a.Items [ k ] * b.Items [ j ];
			}

			return result;
		}

		public static MItem operator + ( MMatrix c1, MMatrix c2 )
		{
			MMatrix m1 = c1.Plain ();
			MMatrix m2 = c2.Plain ();
			if ( m1.Rows != m2.Rows || m1.Cols != m2.Cols )
				throw new GeneralException ( Errors.ErrInvalidRangeOrDimensions );

			MMatrix result = new MMatrix ( false, false, m1.Rows, m1.Cols );
			for ( int i = 0 ; i < m1.Rows ; i++ )
				for ( int j = 0 ; j < m1.Cols ; j++ )
					result [ i, j ] = m1 [ i, j ] + m2 [ i, j ];

			return result;
		}

		public static MItem operator + ( MMatrix c1, MItem c2 )
		{
			return Add ( c1, c2, false );
		}

		public static MItem operator + ( MItem c1, MMatrix c2 )
		{
			return Add ( c2, c1, true );
		}

		/// <summary>
		/// A matrix plus a non-matrix: zero leaves the matrix, an item with a variable (which may
		/// stand for a matrix) stays as a sum, and a number does not fit.
		/// </summary>
		private static MItem Add ( MMatrix matrix, MItem item, bool itemFirst )
		{
			if ( item == Constants.Zero )
				return new MMatrix ( matrix );

			if ( CheckForVar ( item ) )
				return new MItem ( itemFirst ? new MItem [] { item, matrix } : new MItem [] { matrix, item }, "+", null, TermType.Operator, false, false );

			throw new GeneralException ( Errors.ErrInvalidRangeOrDimensions );
		}

		public static MItem operator * ( MMatrix c1, MMatrix c2 )
		{
			return Multiply ( c1.Plain (), c2.Plain () );
		}

		private static MMatrix Multiply ( MMatrix m1, MMatrix m2 )
		{
			if ( m1.Cols != m2.Rows )
				throw new GeneralException ( Errors.ErrInvalidRangeOrDimensions );

			MMatrix result = new MMatrix ( false, false, m1.Rows, m2.Cols );
			for ( int i = 0 ; i < m1.Rows ; i++ )
			{
				WorkingThread.Verify ( true );
				for ( int j = 0 ; j < m2.Cols ; j++ )
				{
					MItem sum = Constants.ZeroCopy;
					for ( int k = 0 ; k < m1.Cols ; k++ )
						sum = sum + m1 [ i, k ] * m2 [ k, j ];
					result [ i, j ] = sum;
				}
			}

			return result;
		}

		/// <summary>
		/// A matrix times a non-matrix multiplies every element, keeping the order of the factors.
		/// </summary>
		public static MItem operator * ( MMatrix c1, MItem c2 )
		{
			MMatrix matrix = c1.Plain ();
			for ( int i = 0 ; i < matrix.Rows ; i++ )
				for ( int j = 0 ; j < matrix.Cols ; j++ )
					matrix [ i, j ] = matrix [ i, j ] * c2;

			return matrix;
		}

		public static MItem operator * ( MItem c1, MMatrix c2 )
		{
			MMatrix matrix = c2.Plain ();
			for ( int i = 0 ; i < matrix.Rows ; i++ )
				for ( int j = 0 ; j < matrix.Cols ; j++ )
					matrix [ i, j ] = c1 * matrix [ i, j ];

			return matrix;
		}

		/// <summary>
		/// A whole exponent gives repeated products of a square matrix, the identity for 0 and
		/// powers of the inverse below 0; any other exponent stays as a power node.
		/// </summary>
		public static MItem operator ^ ( MMatrix c1, MItem c2 )
		{
			if ( !c2.IsDouble () || c2.ToDouble () != System.Math.Truncate ( c2.ToDouble () ) )
				return new MItem ( new MItem [] { new MMatrix ( c1 ), c2 }, "^", null, TermType.Operator, false, false );

			MMatrix matrix = c1.Plain ();
			matrix.CheckSquare ();
			int n = ( int ) c2.ToDouble ();
			if ( n < 0 )
			{
				matrix = matrix.Inverted ();
				n = -n;
			}

			MMatrix result = Identity ( matrix.Rows );
			for ( int i = 0 ; i < n ; i++ )
				result = Multiply ( result, matrix );

			return result;
		}
	}
}
