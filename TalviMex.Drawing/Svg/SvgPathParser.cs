/*
 * Parses in one pass with a cursor-based Reader, while Parse keeps the current point, the start of
 * the subpath and the last control point between commands. A run of numbers without a new letter
 * repeats the command in force. A lowercase command adds the current point to every coordinate it
 * reads. Malformed data throws FormatException.
 */
using System;
using System.Drawing;
using System.Globalization;

namespace TalviMex.Drawing.Svg
{
	/// <summary>
	/// Reads SVG path data (the "d" attribute) and feeds it to a formatter in absolute
	/// coordinates: H and V become lines, S and T get their reflected control points, and the
	/// arc angle is passed in radians.
	/// </summary>
	public static class SvgPathParser
	{
		public static void Parse(string data, ISourceFormatter formatter)
		{
			var reader = new Reader(data ?? string.Empty);
			var current = new PointF();
			var start = new PointF();
			var control = new PointF();
			char command = '\0';
			char previous = '\0';

			while (reader.SkipSeparators())
			{
				if (char.IsLetter(reader.Peek))
				{
					command = reader.Next();
				}
				else if (command == '\0')
				{
					throw new FormatException("SVG path data must start with a command: " + data);
				}
				else if (command == 'M' || command == 'm')
				{
					// Pairs after a moveto are implicit linetos.
					command = command == 'M' ? 'L' : 'l';
				}

				// For a relative command the offset is the point where the segment starts: current
				// (10,20) and "l 5 5" give (15,25). All points of one segment use this same
				// offset, because current changes only after they have all been read.
				bool relative = char.IsLower(command);
				float dx = relative ? current.X : 0;
				float dy = relative ? current.Y : 0;

				switch (char.ToUpperInvariant(command))
				{
					case 'M':
						// The start is kept so that Z can return to it.
						current = start = reader.Point(dx, dy);
						formatter.MoveTo(current);
						break;
					case 'L':
						current = reader.Point(dx, dy);
						formatter.LineTo(current);
						break;
					case 'H':
						current = new PointF(reader.Number() + dx, current.Y);
						formatter.LineTo(current);
						break;
					case 'V':
						current = new PointF(current.X, reader.Number() + dy);
						formatter.LineTo(current);
						break;
					case 'C':
					{
						var pt1 = reader.Point(dx, dy);
						// The second control point is kept so that a following S can reflect it.
						control = reader.Point(dx, dy);
						current = reader.Point(dx, dy);
						formatter.CurveTo(pt1, control, current);
						break;
					}
					case 'S':
					{
						// The old control point is mirrored only after C or S: control (4,0) and
						// current (6,2) give (8,4). Otherwise the first control point is the
						// current point.
						var pt1 = "CcSs".IndexOf(previous) >= 0 ? Reflect(control, current) : current;
						control = reader.Point(dx, dy);
						current = reader.Point(dx, dy);
						formatter.CurveTo(pt1, control, current);
						break;
					}
					case 'Q':
						control = reader.Point(dx, dy);
						current = reader.Point(dx, dy);
						formatter.QuadCurveTo(control, current);
						break;
					case 'T':
						control = "QqTt".IndexOf(previous) >= 0 ? Reflect(control, current) : current;
						current = reader.Point(dx, dy);
						formatter.QuadCurveTo(control, current);
						break;
					case 'A':
					{
						// Radii are sizes, not positions, so they never get the relative offset.
						var size = reader.Point(0, 0);
						float angle = reader.Number() * (float)System.Math.PI / 180f;
						bool isLarge = reader.Flag();
						bool sweep = reader.Flag();
						var end = reader.Point(dx, dy);
						// The start point is passed before current moves to the end.
						formatter.ArcTo(size, angle, isLarge, sweep, end, current);
						current = end;
						break;
					}
					case 'Z':
						formatter.ClosePath();
						// After Z the current point is the subpath start, so a following relative
						// command measures from there.
						current = start;
						break;
					default:
						throw new FormatException("Unknown SVG path command '" + command + "'");
				}
				previous = command;
			}
		}

		private static PointF Reflect(PointF point, PointF center)
		{
			return new PointF(2 * center.X - point.X, 2 * center.Y - point.Y);
		}

		private sealed class Reader
		{
			private readonly string text;
			private int pos;

			public Reader(string text)
			{
				this.text = text;
			}

			public char Peek => text[pos];

			public char Next() => text[pos++];

			/// <summary>
			/// Skips white space and commas; false at the end of the data.
			/// </summary>
			public bool SkipSeparators()
			{
				while (pos < text.Length && (char.IsWhiteSpace(text[pos]) || text[pos] == ','))
					pos++;
				return pos < text.Length;
			}

			public PointF Point(float dx, float dy)
			{
				float x = Number();
				return new PointF(x + dx, Number() + dy);
			}

			public bool Flag()
			{
				// A flag is exactly one character, so packed flags such as "11" read as two flags.
				if (!SkipSeparators() || (text[pos] != '0' && text[pos] != '1'))
					throw new FormatException("SVG arc flag expected at " + pos);
				return text[pos++] == '1';
			}

			public float Number()
			{
				if (!SkipSeparators())
					throw new FormatException("SVG path data ends where a number is expected");
				int begin = pos;
				if (text[pos] == '+' || text[pos] == '-')
					pos++;
				bool dot = false;
				// Digits are read with at most one dot: "0.5.5" reads as 0.5 and then .5. "10-5"
				// reads as 10 and -5, since a sign is taken only at the start.
				while (pos < text.Length && (char.IsDigit(text[pos]) || (text[pos] == '.' && !dot)))
					dot |= text[pos++] == '.';
				if (pos < text.Length && (text[pos] == 'e' || text[pos] == 'E'))
				{
					pos++;
					if (pos < text.Length && (text[pos] == '+' || text[pos] == '-'))
						pos++;
					while (pos < text.Length && char.IsDigit(text[pos]))
						pos++;
				}
				float value;
				// Invariant culture keeps the dot as the decimal mark. A token with no digits,
				// such as a lone "-", fails here and throws.
				if (!float.TryParse(text.Substring(begin, pos - begin), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
					throw new FormatException("Invalid number in SVG path data at " + begin);
				return value;
			}
		}
	}
}
