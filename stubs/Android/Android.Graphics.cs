// Stand-in for the Android API (see Android.csproj): Android.Graphics. A Canvas draws nothing; it
// keeps only its size, clip and transform. A Paint measures text with a fixed advance per
// character. A Bitmap keeps its size and the bytes it was decoded from.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Graphics
{
	public struct Color
	{
		public byte R, G, B, A;

		public Color(int r, int g, int b, int a)
		{
			R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a;
		}

		public static Color Transparent => new Color(0, 0, 0, 0);
		public static Color White => new Color(255, 255, 255, 255);
		public static Color Black => new Color(0, 0, 0, 255);

		public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;

		public static explicit operator int(Color color) => color.ToArgb();
	}

	public class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;

		public Rect() { }

		public Rect(int left, int top, int right, int bottom)
		{
			Left = left; Top = top; Right = right; Bottom = bottom;
		}

		public int Width() => Right - Left;
		public int Height() => Bottom - Top;
	}

	public class RectF : Java.Lang.Object
	{
		public float Left, Top, Right, Bottom;

		public RectF() { }

		public RectF(float left, float top, float right, float bottom)
		{
			Left = left; Top = top; Right = right; Bottom = bottom;
		}

		public float Width() => Right - Left;
		public float Height() => Bottom - Top;
	}

	/// <summary>An affine transform: x' = a*x + b*y + tx, y' = c*x + d*y + ty.</summary>
	public class Matrix : Java.Lang.Object
	{
		internal float a = 1, b, c, d = 1, tx, ty;

		public Matrix() { }

		internal Matrix(Matrix m)
		{
			a = m.a; b = m.b; c = m.c; d = m.d; tx = m.tx; ty = m.ty;
		}

		internal void PreConcat(float na, float nb, float nc, float nd, float ntx, float nty)
		{
			float ra = a * na + b * nc, rb = a * nb + b * nd, rc = c * na + d * nc, rd = c * nb + d * nd;
			float rtx = a * ntx + b * nty + tx, rty = c * ntx + d * nty + ty;
			a = ra; b = rb; c = rc; d = rd; tx = rtx; ty = rty;
		}

		/// <summary>Rotates by degrees after the current transform.</summary>
		public bool PostRotate(float degrees)
		{
			double r = degrees * System.Math.PI / 180;
			float cos = (float)System.Math.Cos(r), sin = (float)System.Math.Sin(r);
			float na = cos * a - sin * c, nb = cos * b - sin * d, nc = sin * a + cos * c, nd = sin * b + cos * d;
			float ntx = cos * tx - sin * ty, nty = sin * tx + cos * ty;
			a = na; b = nb; c = nc; d = nd; tx = ntx; ty = nty;
			return true;
		}

		public bool Invert(Matrix inverse)
		{
			float det = a * d - b * c;
			if (det == 0)
				return false;
			inverse.a = d / det; inverse.b = -b / det; inverse.c = -c / det; inverse.d = a / det;
			inverse.tx = -(inverse.a * tx + inverse.b * ty);
			inverse.ty = -(inverse.c * tx + inverse.d * ty);
			return true;
		}

		public void MapPoints(float[] pts)
		{
			for (int i = 0; i + 1 < pts.Length; i += 2)
			{
				float x = pts[i], y = pts[i + 1];
				pts[i] = a * x + b * y + tx;
				pts[i + 1] = c * x + d * y + ty;
			}
		}
	}

	public class Path : Java.Lang.Object
	{
		readonly List<float> points = new List<float>();

		public void MoveTo(float x, float y) => points.AddRange(new[] { x, y });
		public void LineTo(float x, float y) => points.AddRange(new[] { x, y });
		/// <summary>
		/// The arc itself is not traced: the oval's corners are stored as two points, so
		/// ComputeBounds covers the whole oval, unlike Android, which bounds only the arc.
		/// </summary>
		public void ArcTo(RectF oval, float startAngle, float sweepAngle) => points.AddRange(new[] { oval.Left, oval.Top, oval.Right, oval.Bottom });
		public void CubicTo(float x1, float y1, float x2, float y2, float x3, float y3) => points.AddRange(new[] { x1, y1, x2, y2, x3, y3 });
		public void QuadTo(float x1, float y1, float x2, float y2) => points.AddRange(new[] { x1, y1, x2, y2 });
		public void Close() { }

		/// <summary>The bounds of all points given, control points included.</summary>
		public void ComputeBounds(RectF bounds, bool exact)
		{
			if (points.Count == 0)
			{
				bounds.Left = bounds.Top = bounds.Right = bounds.Bottom = 0;
				return;
			}
			bounds.Left = bounds.Top = float.MaxValue;
			bounds.Right = bounds.Bottom = float.MinValue;
			for (int i = 0; i < points.Count; i += 2)
			{
				bounds.Left = System.Math.Min(bounds.Left, points[i]);
				bounds.Right = System.Math.Max(bounds.Right, points[i]);
				bounds.Top = System.Math.Min(bounds.Top, points[i + 1]);
				bounds.Bottom = System.Math.Max(bounds.Bottom, points[i + 1]);
			}
		}

		public void Transform(Matrix matrix)
		{
			var pts = points.ToArray();
			matrix.MapPoints(pts);
			points.Clear();
			points.AddRange(pts);
		}
	}

	public class PathEffect : Java.Lang.Object { }

	public class DashPathEffect : PathEffect
	{
		public DashPathEffect(float[] intervals, float phase) { }
	}

	public class Shader : Java.Lang.Object
	{
		public enum TileMode { Clamp, Repeat, Mirror }
	}

	public class LinearGradient : Shader
	{
		public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, Shader.TileMode tile) { }
	}

	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldItalic = 3
	}

	public class Typeface : Java.Lang.Object
	{
		public TypefaceStyle Style { get; private set; }

		public static Typeface Default { get; } = new Typeface();

		public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface { Style = style };

		/// <summary>The stand-in reads no font files: text is measured with fixed advances (Paint).</summary>
		public static Typeface CreateFromAsset(Content.Res.AssetManager mgr, string path) => new Typeface();
	}

	public class Paint : Java.Lang.Object
	{
		/// <summary>Every character advances by this part of the text size.</summary>
		const float Advance = 0.55f;

		public enum Align { Left, Center, Right }

		public enum Style { Fill, Stroke, FillAndStroke }

		public class FontMetricsInt : Java.Lang.Object
		{
			public int Ascent, Descent, Leading, Top, Bottom;
		}

		public bool AntiAlias { get; set; }
		public Align TextAlign { get; set; }
		public float StrokeMiter { get; set; } = 4;
		public float StrokeWidth { get; set; }
		public Color Color { get; set; } = Color.Black;
		public float TextSize { get; set; } = 12;

		Shader shader;
		Style style;
		Typeface typeface;
		PathEffect pathEffect;

		public void Set(Paint src)
		{
			AntiAlias = src.AntiAlias; TextAlign = src.TextAlign; StrokeMiter = src.StrokeMiter; StrokeWidth = src.StrokeWidth;
			Color = src.Color; TextSize = src.TextSize; shader = src.shader; style = src.style; typeface = src.typeface; pathEffect = src.pathEffect;
		}

		public Shader SetShader(Shader shader) => this.shader = shader;
		public void SetStyle(Style style) => this.style = style;
		public Typeface SetTypeface(Typeface typeface) => this.typeface = typeface;
		public PathEffect SetPathEffect(PathEffect effect) => pathEffect = effect;

		public void GetTextBounds(string text, int start, int end, Rect bounds)
		{
			var m = GetFontMetricsInt();
			bounds.Left = 0;
			bounds.Top = m.Ascent;
			// Only the span length counts, not the glyphs, whereas Android measures the ink of the
			// actual text: 5 characters at TextSize 12 give Right = Ceiling(5 * 12 * 0.55) = 33.
			bounds.Right = (int)System.Math.Ceiling((end - start) * TextSize * Advance);
			bounds.Bottom = m.Descent;
		}

		public FontMetricsInt GetFontMetricsInt()
		{
			// Android reads these from the typeface; this stub derives them from TextSize alone:
			// at 12, Ascent = -Ceiling(11.16) = -12 and Descent = Ceiling(2.88) = 3.
			int ascent = (int)System.Math.Ceiling(TextSize * 0.93f), descent = (int)System.Math.Ceiling(TextSize * 0.24f);
			return new FontMetricsInt { Ascent = -ascent, Descent = descent, Top = -ascent, Bottom = descent, Leading = 0 };
		}
	}

	public class Bitmap : Java.Lang.Object
	{
		public enum CompressFormat { Jpeg, Png, Webp }

		public enum Config { Argb8888 }

		internal byte[] encoded;
		internal CompressFormat encodedFormat;

		public int Width { get; internal set; }
		public int Height { get; internal set; }

		public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap { Width = width, Height = height };

		public static Bitmap CreateBitmap(Bitmap source) => new Bitmap { Width = source.Width, Height = source.Height, encoded = source.encoded, encodedFormat = source.encodedFormat };

		/// <summary>A transformed copy, as large as the bounds of the transformed area.</summary>
		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
		{
			// Source pixels, x and y are ignored and the result holds no image data, unlike
			// Android; only the size follows the matrix: a 40 x 20 area rotated by 90 degrees
			// gives a 20 x 40 bitmap.
			var pts = new float[] { 0, 0, width, 0, 0, height, width, height };
			m?.MapPoints(pts);
			float minX = float.MaxValue, maxX = float.MinValue, minY = float.MaxValue, maxY = float.MinValue;
			for (int i = 0; i < pts.Length; i += 2)
			{
				minX = System.Math.Min(minX, pts[i]); maxX = System.Math.Max(maxX, pts[i]);
				minY = System.Math.Min(minY, pts[i + 1]); maxY = System.Math.Max(maxY, pts[i + 1]);
			}
			return new Bitmap { Width = (int)System.Math.Round(maxX - minX), Height = (int)System.Math.Round(maxY - minY) };
		}

		/// <summary>Writes the decoded bytes again when the format is the same, otherwise a blank image of the size.</summary>
		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			// Quality is ignored, and Webp is written as PNG here, while Android encodes WebP.
			if (encoded != null && format == encodedFormat)
			{
				stream.Write(encoded, 0, encoded.Length);
				return true;
			}
			using (var bmp = new System.Drawing.Bitmap(System.Math.Max(Width, 1), System.Math.Max(Height, 1)))
				bmp.Save(stream, format == CompressFormat.Jpeg ? System.Drawing.Imaging.ImageFormat.Jpeg : System.Drawing.Imaging.ImageFormat.Png);
			return true;
		}
	}

	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public string OutMimeType { get; set; }
		}

		public static Bitmap DecodeFile(string pathName)
		{
			using (var stream = File.OpenRead(pathName))
				return DecodeStream(stream);
		}

		public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts)
		{
			var bmp = DecodeStream(stream);
			if (opts != null)
				opts.OutMimeType = bmp == null ? null : bmp.encodedFormat == Bitmap.CompressFormat.Jpeg ? "image/jpeg" : "image/png";
			return bmp;
		}

		/// <summary>Null when the bytes are no image.</summary>
		public static Bitmap DecodeStream(Stream stream)
		{
			var memory = new MemoryStream();
			stream.CopyTo(memory);
			try
			{
				memory.Position = 0;
				using (var image = System.Drawing.Image.FromStream(memory))
				{
					var format = image.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.Jpeg) ? Bitmap.CompressFormat.Jpeg : Bitmap.CompressFormat.Png;
					return new Bitmap { encoded = memory.ToArray(), encodedFormat = format, Width = image.Width, Height = image.Height };
				}
			}
			catch (ArgumentException)
			{
				return null;
			}
		}
	}

	public class Canvas : Java.Lang.Object
	{
		class State
		{
			public Matrix Matrix;
			public RectF Clip;
		}

		Matrix matrix = new Matrix();
		RectF clip;
		readonly Stack<State> states = new Stack<State>();

		public Canvas() : this(0, 0) { }

		public Canvas(Bitmap bitmap) : this(bitmap.Width, bitmap.Height) { }

		/// <summary>A canvas over a window of the given size.</summary>
		public Canvas(int width, int height)
		{
			clip = new RectF(0, 0, width, height);
		}

		/// <summary>The clip in the current (untransformed by rotation) coordinates.</summary>
		public Rect ClipBounds
		{
			get
			{
				var inverse = new Matrix();
				matrix.Invert(inverse);
				var pts = new[] { clip.Left, clip.Top, clip.Right, clip.Bottom };
				inverse.MapPoints(pts);
				return new Rect((int)System.Math.Floor(System.Math.Min(pts[0], pts[2])), (int)System.Math.Floor(System.Math.Min(pts[1], pts[3])),
					(int)System.Math.Ceiling(System.Math.Max(pts[0], pts[2])), (int)System.Math.Ceiling(System.Math.Max(pts[1], pts[3])));
			}
		}

		public Matrix Matrix => new Matrix(matrix);

		public int Save()
		{
			states.Push(new State { Matrix = new Matrix(matrix), Clip = new RectF(clip.Left, clip.Top, clip.Right, clip.Bottom) });
			return states.Count;
		}

		public void Restore()
		{
			var s = states.Pop();
			matrix = s.Matrix;
			clip = s.Clip;
		}

		public bool ClipRect(float left, float top, float right, float bottom)
		{
			var pts = new[] { left, top, right, bottom };
			matrix.MapPoints(pts);
			clip.Left = System.Math.Max(clip.Left, System.Math.Min(pts[0], pts[2]));
			clip.Top = System.Math.Max(clip.Top, System.Math.Min(pts[1], pts[3]));
			clip.Right = System.Math.Min(clip.Right, System.Math.Max(pts[0], pts[2]));
			clip.Bottom = System.Math.Min(clip.Bottom, System.Math.Max(pts[1], pts[3]));
			return clip.Right > clip.Left && clip.Bottom > clip.Top;
		}

		public void Concat(Matrix m) => matrix.PreConcat(m.a, m.b, m.c, m.d, m.tx, m.ty);
		public void Translate(float dx, float dy) => matrix.PreConcat(1, 0, 0, 1, dx, dy);
		public void Scale(float sx, float sy) => matrix.PreConcat(sx, 0, 0, sy, 0, 0);

		public void Rotate(float degrees)
		{
			double r = degrees * System.Math.PI / 180;
			float cos = (float)System.Math.Cos(r), sin = (float)System.Math.Sin(r);
			matrix.PreConcat(cos, -sin, sin, cos, 0, 0);
		}

		/// <summary>
		/// Every Draw method has an empty body, so nothing is rendered, unlike Android; only the
		/// canvas's transform and clip change.
		/// </summary>
		public void DrawColor(Color color) { }
		public void DrawText(string text, float x, float y, Paint paint) { }
		public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) { }
		public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) { }
		public void DrawPath(Path path, Paint paint) { }
		public void DrawRect(RectF rect, Paint paint) { }
		public void DrawOval(RectF oval, Paint paint) { }
		public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) { }
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object { }

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color) { Color = color; }

		public Color Color { get; }
	}
}
