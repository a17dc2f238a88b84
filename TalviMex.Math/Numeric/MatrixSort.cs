/*
 * Sorts one row, column or vector of a TNumber matrix ascending by Shell sort with gaps 1, 4, 13,
 * 40 and so on. Sort builds an instance with the kind and line index; StartSort takes the line
 * length, Init makes the gaps, and passes read through GetElem and swap in place through
 * ChangeElem.
 */
using System;
namespace TalviMex.Math.Numeric
{
	internal class MatrixSort
	{
		public enum TypeSort
		{
			RowSort,
			ColSort,
			VectorSort
		}

		private readonly TypeSort typeSort;
		private readonly int index;

		private int[] stepList;
		private int amountStep;

		public MatrixSort(TypeSort type, int ind)
		{
			this.typeSort = type;
			this.index = ind;
		}
		private int GetSizeMatrix(ref TNumber[,] matrix)
		{
			switch (typeSort)
			{
				case TypeSort.VectorSort:
					// More than one row means a column vector; otherwise it is read as a row.
					if (matrix.GetLength(0) > 1)
						return matrix.GetLength(0);
					else
						return matrix.GetLength(1);
				case TypeSort.RowSort:
					return matrix.GetLength(1);
				case TypeSort.ColSort:
					return matrix.GetLength(0);
			}
			return 0;
		}
		/// <summary>
		/// Makes gaps (3^(k+1)-1)/2 until three times the last exceeds size, keeping that last; for
		/// size 10 the gaps are 1 and 4 and amountStep ends at 1.
		/// </summary>
		private void Init(int size)
		{
			stepList = new int[size / 3 + 1];

			amountStep = 0;
			do
			{
				stepList[amountStep] = (int)((System.Math.Pow(3.0, (amountStep + 1)) - 1) / 2.0);
				amountStep++;
			} while ((3.0 * stepList[amountStep - 1]) <= size);
			amountStep--;
		}
		private TNumber GetElem(TNumber[,] matrix, int ind)
		{
			switch (typeSort)
			{
				case TypeSort.VectorSort:
					if (matrix.GetLength(0) > 1)
						return matrix[ind, 0];
					return matrix[0, ind];
				case TypeSort.RowSort:
					return matrix[index, ind];
				case TypeSort.ColSort:
					return matrix[ind, index];
			}
			return (TNumber)0.0;
		}
		private void ChangeElem(ref TNumber[,] matrix, int ind1, int ind2)
		{
			switch (typeSort)
			{
				case TypeSort.VectorSort:
					if (matrix.GetLength(0) > 1)
					{
						TNumber tNumber = matrix[ind1, 0];
						matrix[ind1, 0] = matrix[ind2, 0];
						matrix[ind2, 0] = tNumber;
					}
					else
					{
						TNumber tNumber2 = matrix[0, ind1];
						matrix[0, ind1] = matrix[0, ind2];
						matrix[0, ind2] = tNumber2;
					}
					break;
				case TypeSort.RowSort:
				{
					// Sorting a row swaps whole columns, so every row is reordered alike; column
					// sorts likewise swap whole rows.
					for (int i = 0; i < matrix.GetLength(0); i++)
					{
						TNumber tNumber3 = matrix[i, ind1];
						matrix[i, ind1] = matrix[i, ind2];
						matrix[i, ind2] = tNumber3;
					}
					break;
				}
				case TypeSort.ColSort:
				{
					for (int j = 0; j < matrix.GetLength(1); j++)
					{
						TNumber tNumber4 = matrix[ind1, j];
						matrix[ind1, j] = matrix[ind2, j];
						matrix[ind2, j] = tNumber4;
					}
					break;
				}
			}
		}
		private void StartSort(ref TNumber[,] matrix)
		{
			int sizeMatrix = GetSizeMatrix(ref matrix);
			this.Init(sizeMatrix);
			for (int i = amountStep; i >= 0; i--)
			{
				int num = stepList[i];
				bool flag;
				do
				{
					flag = true;
					// Only positions at multiples of the gap are compared; the final gap of 1
					// repeats until a pass makes no swap, leaving the line ascending.
					for (int j = num; j < sizeMatrix; j += num)
					{
						if (this.GetElem(matrix, j - num) > this.GetElem(matrix, j))
						{
							this.ChangeElem(ref matrix, j - num, j);
							flag = false;
						}
					}
				} while (!flag);
			}
		}
		public static void Sort(ref TNumber[,] matrix, TypeSort type, int ind)
		{
			new MatrixSort(type,
			               ind).StartSort(ref matrix);
		}
	}
}
