using System;
using System.Collections.Generic;
using System.Drawing;

using TalviMex.Drawing;
using TalviMex.Manager;
using TalviMex.Math;
using TalviMex.Math.Numeric;

namespace TalviMex.Controls
{
	/// <summary>
	/// The drawing area of a plot: the axes and one curve per plotted function, sampled once per
	/// pixel column over XMin..XMax when the plot is evaluated; the Y range is taken from the
	/// values.
	/// </summary>
	public class PlotCanvas : RegionEvaluable
	{
		private static readonly ColorPen[] CurvePens = {
			new ColorPen(Color.Blue), new ColorPen(Color.Red), new ColorPen(Color.Green), new ColorPen(Color.Magenta) };
		private static readonly ColorPen AxisPen = new ColorPen(Color.Gray);

		// One array per function, one point per sample; Y is NaN where the function has no value.
		private List<PointF[]> curves;
		private float yMin;
		private float yMax;

		public float XMin { get; set; }
		public float XMax { get; set; }

		public PlotCanvas(SessionProfile sessionProfile) : base(sessionProfile)
		{
			curves = new List<PointF[]>();
			XMin = -10;
			XMax = 10;
			Size = new Size(300, 200);
		}

		public PlotCanvas(PlotCanvas value) : base(value)
		{
			curves = new List<PointF[]>(value.curves);
			XMin = value.XMin;
			XMax = value.XMax;
			yMin = value.yMin;
			yMax = value.yMax;
		}

		public override RegionBase Clone()
		{
			return new PlotCanvas(this);
		}

		public override bool IsEmpty()
		{
			return curves.Count == 0;
		}

		/// <summary>
		/// The plot region evaluates its canvas with the formula line (Evaluate).
		/// </summary>
		public override void OnEvaluation(Store store)
		{
		}

		/// <summary>
		/// Samples the formula over XMin..XMax with its variable (the first name that is not
		/// built in, else x) bound in a copy of the store. A matrix value gives one function per
		/// element. When no sample has a value, the first error is thrown.
		/// </summary>
		internal void Evaluate(Term[] formula, Store store)
		{
			string variable = "x";
			foreach (Term term in formula)
			{
				if (term.Type == TermType.Operand && char.IsLetter(term.Text[0]) && !store.IsDefined(term, false, true, true))
				{
					variable = term.Text;
					break;
				}
			}

			Store local = store.CloneShare();
			int count = System.Math.Max(Size.Width, 2);
			List<PointF[]> values = new List<PointF[]>();
			Exception error = null;
			for (int i = 0; i <= count; i++)
			{
				float x = XMin + (XMax - XMin) * i / count;
				BaseEntry value;
				try
				{
					local.AddDefinition(variable, Entry.Create(new TNumber(x).obj.ToTerms()));
					value = Computation.NumericCalculation(Entry.Create(formula), local).obj;
				}
				catch (Exception e)
				{
					if (error == null)
						error = e;
					continue;
				}
				TMatrix matrix = value as TMatrix;
				int functions = matrix != null ? matrix.GetLength(0) * matrix.GetLength(1) : 1;
				for (int k = 0; k < functions; k++)
				{
					if (values.Count <= k)
					{
						PointF[] curve = new PointF[count + 1];
						for (int j = 0; j <= count; j++)
							curve[j] = new PointF(XMin + (XMax - XMin) * j / count, float.NaN);
						values.Add(curve);
					}
					try
					{
						double y = matrix != null ? matrix[k / matrix.GetLength(1), k % matrix.GetLength(1)].obj.ToDouble() : value.ToDouble();
						values[k][i].Y = (float)y;
					}
					catch
					{
					}
				}
			}
			if (values.Count == 0 && error != null)
				throw error;

			yMin = float.MaxValue;
			yMax = float.MinValue;
			foreach (PointF[] curve in values)
			{
				foreach (PointF point in curve)
				{
					if (!float.IsNaN(point.Y) && !float.IsInfinity(point.Y))
					{
						yMin = System.Math.Min(yMin, point.Y);
						yMax = System.Math.Max(yMax, point.Y);
					}
				}
			}
			// A constant or empty plot gets a range of 1 around its value.
			if (yMin >= yMax)
			{
				yMin = yMin == float.MaxValue ? -1 : yMin - 1;
				yMax = yMin + 2;
			}
			curves = values;
		}

		private float ToX(RectangleF bounds, float x)
		{
			return bounds.Left + (x - XMin) / (XMax - XMin) * bounds.Width;
		}

		private float ToY(RectangleF bounds, float y)
		{
			return bounds.Bottom - (y - yMin) / (yMax - yMin) * bounds.Height;
		}

		/// <summary>
		/// The axes cross at the origin, or run along the nearest edges when it is outside the
		/// ranges; a curve is broken where the function has no value.
		/// </summary>
		public override void OnPaint(PaintEventOptions e)
		{
			RectangleF bounds = e.ClipRectangle;
			e.Graphics.FillRectangle(brush[1], bounds.X, bounds.Y, bounds.Width, bounds.Height);
			float x0 = System.Math.Min(System.Math.Max(ToX(bounds, 0), bounds.Left), bounds.Right);
			float y0 = System.Math.Min(System.Math.Max(ToY(bounds, 0), bounds.Top), bounds.Bottom);
			e.Graphics.DrawLine(AxisPen, bounds.Left, y0, bounds.Right, y0);
			e.Graphics.DrawLine(AxisPen, x0, bounds.Top, x0, bounds.Bottom);

			List<PointF[]> current = curves;
			for (int k = 0; k < current.Count; k++)
			{
				List<PointF> run = new List<PointF>();
				foreach (PointF point in current[k])
				{
					if (float.IsNaN(point.Y) || float.IsInfinity(point.Y))
					{
						DrawRun(e.Graphics, CurvePens[k % CurvePens.Length], run);
						continue;
					}
					run.Add(new PointF(ToX(bounds, point.X), ToY(bounds, point.Y)));
				}
				DrawRun(e.Graphics, CurvePens[k % CurvePens.Length], run);
			}
		}

		private static void DrawRun(IGraphics g, ColorPen pen, List<PointF> run)
		{
			if (run.Count > 1)
				g.DrawPolyline(pen, run.ToArray());
			run.Clear();
		}
	}
}
