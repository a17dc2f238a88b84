/*
 * Records path commands as a list of PathStep objects rather than drawing them. Each MoveTo,
 * LineTo, CurveTo and QuadCurveTo call appends one step in call order, and ClosePath only sets a
 * flag. ArcTo turns an elliptical arc given by SVG-style endpoint parameters into cubic curves
 * added through CurveTo; those curves continue from startPoint without adding a move step. Callers
 * issue commands first and then read Steps and IsClosed; the class itself never removes steps.
 */
using System;
using System.Collections.Generic;
using SysDrawing = System.Drawing;

namespace TalviMex.Drawing.Svg
{
	public class GraphicsFormatter : ISourceFormatter
	{
		/// <summary>
		/// Set by ClosePath and never cleared here; closing adds no step to Steps.
		/// </summary>
		public bool IsClosed { get; private set; }

		/// <summary>
		/// Starts empty from the constructor and grows by one entry per path command, including
		/// each cubic produced by ArcTo.
		/// </summary>
		public List<PathStep> Steps { get; private set; }

		public GraphicsFormatter()
		{
			this.Steps = new List<PathStep>();
		}

		public void ClosePath()
		{
			this.IsClosed = true;
		}

		public void MoveTo(SysDrawing.PointF pt)
		{
			this.Steps.Add(new PathMoveTo(
				pt.X,
				pt.Y
			));
		}

		public void CurveTo(SysDrawing.PointF pt1, SysDrawing.PointF pt2, SysDrawing.PointF pt3)
		{
			this.Steps.Add(new PathCubicTo(pt1, pt2, pt3));
		}

		public void LineTo(SysDrawing.PointF pt)
		{
			this.Steps.Add(new PathLineTo(
				pt.X,
				pt.Y
			));
		}

		public void QuadCurveTo(SysDrawing.PointF pt1, SysDrawing.PointF pt2)
		{
			this.Steps.Add(new PathQuadCurveTo(pt1, pt2));
		}

		/// <summary>
		/// Treats a value as zero when its magnitude is below 0.000019; ArcTo uses this to detect
		/// coinciding endpoints and degenerate radii.
		/// </summary>
		private static bool IsNearZero(float value)
		{
			return System.Math.Abs(value) < 0.000019;
		}

		/// <summary>
		/// Appends four quarter cubics from center+(width,0) through the +y, -x and -y axis points
		/// and back to the start, with no move step.
		/// </summary>
		private void DrawFullEllipse(SysDrawing.PointF center, SysDrawing.PointF radii, float angle)
		{
			double width = radii.X;
			double height = radii.Y;

			// Handle factor for a quarter turn: 4/3·(1−cos45°)/sin45° ≈ 0.5523, so each handle
			// lies about 55% of the radius from its endpoint along the tangent.
			var a = 4f / 3f * (1f - (float)System.Math.Cos(System.Math.PI / 4f)) / (float)System.Math.Sin(System.Math.PI / 4f);

			var p1x = center.X + width;
			var p1y = center.Y;

			var p2x = center.X;
			var p2y = center.Y + height;

			var p3x = center.X - width;
			var p3y = center.Y;

			var p4x = center.X;
			var p4y = center.Y - height;

			// The first handle of each quarter leaves its start point along the tangent, and the
			// second enters the end point, each offset by a times the matching radius.
			var cp11 = new SysDrawing.PointF((float)(p1x), (float)(p1y + a * height));
			var cp12 = new SysDrawing.PointF((float)(p2x + a * width), (float)(p2y));
			this.CurveTo(cp11, cp12, new SysDrawing.PointF((float)p2x, (float)p2y));

			var cp21 = new SysDrawing.PointF((float)(p2x - a * width), (float)(p2y));
			var cp22 = new SysDrawing.PointF((float)(p3x), (float)(p3y + a * height));
			this.CurveTo(cp21, cp22, new SysDrawing.PointF((float)p3x, (float)p3y));

			var cp31 = new SysDrawing.PointF((float)(p3x), (float)(p3y - a * height));
			var cp32 = new SysDrawing.PointF((float)(p4x - a * width), (float)(p4y));
			this.CurveTo(cp31, cp32, new SysDrawing.PointF((float)p4x, (float)p4y));

			var cp41 = new SysDrawing.PointF((float)(p4x + a * width), (float)(p4y));
			var cp42 = new SysDrawing.PointF((float)(p1x), (float)(p1y - a * height));
			this.CurveTo(cp41, cp42, new SysDrawing.PointF((float)p1x, (float)p1y));
		}

		// Adapted from http://www.w3.org/TR/SVG/implnote.html#ArcConversionEndpointToCenter
		public void ArcTo(SysDrawing.PointF size, float angle, bool isLarge, bool sweep, SysDrawing.PointF endPoint, SysDrawing.PointF startPoint)
		{
			// When start and end coincide, only a large arc adds anything: a full ellipse whose
			// rightmost point is startPoint. A small arc adds no step.
			if ((IsNearZero(endPoint.X - startPoint.X)) && (IsNearZero(endPoint.Y - startPoint.Y)))
			{
				if (isLarge)
				{
					this.DrawFullEllipse(new SysDrawing.PointF(startPoint.X - size.X, startPoint.Y), size, angle);
				}
			}
			else if (IsNearZero(size.X) || IsNearZero(size.Y))
			{
				// A radius near zero reduces the arc to a straight line to endPoint.
				this.LineTo(endPoint);
			}
			else
			{
				var rx = System.Math.Abs(size.X);
				var ry = System.Math.Abs(size.Y);

				// angle goes straight into Math.Cos and Math.Sin, so it is read in radians.
				var cosPhi = System.Math.Cos(angle);
				var sinPhi = System.Math.Sin(angle);

				// Half the chord, rotated by -angle, gives the start point relative to the chord
				// midpoint in the ellipse's own axes as (coordX, coordY).
				var halfDiffO = (startPoint.X - endPoint.X) / 2;
				var halfDiffA = (startPoint.Y - endPoint.Y) / 2;

				var coordX = cosPhi * halfDiffO + sinPhi * halfDiffA;
				var coordY = cosPhi * halfDiffA - sinPhi * halfDiffO;

				// Check that radii are large enough
				var checker = System.Math.Pow(coordX, 2) / System.Math.Pow(rx, 2)
					+ System.Math.Pow(coordY, 2) / System.Math.Pow(ry, 2);

				// Radii too small to span the chord are scaled up by sqrt(checker); for example, a
				// checker of 4 doubles both radii so the chord just fits.
				if (checker > 1)
				{
					var sqrt = (float)System.Math.Sqrt(checker);
					rx *= sqrt;
					ry *= sqrt;
				}

				// Compute (cx, cy) from (x1, y1)
				var diff = System.Math.Pow(rx, 2) * System.Math.Pow(ry, 2)
					- System.Math.Pow(rx, 2) * System.Math.Pow(coordY, 2)
					- System.Math.Pow(ry, 2) * System.Math.Pow(coordX, 2);

				double centerX;
				double centerY;
				double cx1;
				double cy1;

				if (diff < 0)
				{
					var fix = (float)System.Math.Sqrt(1 - diff / (System.Math.Pow(rx, 2) * System.Math.Pow(ry, 2)));
					rx *= fix;
					ry *= fix;
					centerX = 0;
					centerY = 0;
					cx1 = 0;
					cy1 = 0;
				}
				else
				{
					// diff becomes the center-offset factor, and its sign picks which of the two
					// possible centers is used: it is negated when isLarge equals sweep.
					diff = System.Math.Sqrt(diff / (System.Math.Pow(rx, 2) * System.Math.Pow(coordY, 2) + System.Math.Pow(ry, 2) * System.Math.Pow(coordX, 2)));
					if (isLarge == sweep)
					{
						diff = -diff;
					}

					// The center is found in the rotated frame, rotated back by angle, and then
					// shifted by the chord midpoint.
					centerX = diff * (rx * coordY / ry);
					centerY = diff * (-ry * coordX / rx);
					cx1 = cosPhi * centerX - sinPhi * centerY;
					cy1 = sinPhi * centerX + cosPhi * centerY;
				}

				cx1 += (startPoint.X + endPoint.X) / 2;
				cy1 += (startPoint.Y + endPoint.Y) / 2;

				// Compute θ1 and Δθ
				var delta = System.Math.Atan2((coordY - centerY) / ry, (coordX - centerX) / rx);
				// start is delta moved into [0, 2π); end is the angle of the mirrored point, which
				// is the arc's end on the ellipse.
				var start = delta < 0 ? 2 * System.Math.PI + delta : delta;
				var end = System.Math.Atan2((-coordY - centerY) / ry, (-coordX - centerX) / rx);
				// The counterclockwise span from delta to end wraps by 2π when end is smaller; for
				// example, delta 3 and end 1 give 2π−2 ≈ 4.28.
				var rest = end < delta ? 2 * System.Math.PI - delta + end : end - delta;

				// sweep true keeps the span positive; false makes it negative by subtracting a
				// full turn.
				if (sweep)
				{
					if (rest < 0) rest += 2 * System.Math.PI;
				}
				else if (rest > 0)
				{
					rest -= 2 * System.Math.PI;
				}

				// Draw curves
				var num = (int)System.Math.Abs(rest / System.Math.PI) + 1;
				// num is ⌊|rest|/π⌋+1, so each segment spans less than π; for example, rest 3π/2
				// gives num 2 and distance 3π/4.
				var distance = rest / num;
				// Same handle formula as the full ellipse, applied to one segment; for a distance
				// of π/2 it gives about 0.5523.
				var xAdd = (float)( 4.0 / 3 * (1 - System.Math.Cos(distance / 2)) / System.Math.Sin(distance / 2));

				// Products of rotation and radii, used to map unit-circle points and tangents onto
				// the rotated ellipse.
				var cA = cosPhi * rx;
				var cB = cosPhi * ry;
				var cC = sinPhi * rx;
				var cD = sinPhi * ry;

				var cx = System.Math.Cos(start);
				var sx = System.Math.Sin(start);

				var eta1 = new SysDrawing.PointF();
				var eta2 = new SysDrawing.PointF();

				// Each pass appends one cubic. eta1 offsets the current start along the tangent at
				// start, eta2 offsets the new end back along the tangent at end2, and that end
				// becomes the next start. PointF is a struct, so overwriting the parameters leaves
				// the caller's values unchanged.
				for (var i = 0; i < num; i++)
				{
					var end2 = start + distance;
					var cos = System.Math.Cos(end2);
					var sin = System.Math.Sin(end2);

					eta1.X = (float)(startPoint.X - xAdd * (cA * sx + cD * cx));
					eta1.Y = (float)(startPoint.Y + xAdd * (cB * cx - cC * sx));

					endPoint.X = (float)(cx1 + (cA * cos - cD * sin));
					endPoint.Y = (float)(cy1 + (cC * cos + cB * sin));

					eta2.X = (float)(endPoint.X + xAdd * (cA * sin + cD * cos));
					eta2.Y = (float)(endPoint.Y + xAdd * (cC * sin - cB * cos));

					this.CurveTo(eta1, eta2, endPoint);

					startPoint = endPoint;
					start = end2;
					cx = cos;
					sx = sin;
				}
			}
		}
	}
}
