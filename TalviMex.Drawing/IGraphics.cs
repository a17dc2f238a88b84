/*
 * Abstracts a drawing surface. It exposes resolution and clip bounds, a saved-state stack, fill
 * and stroke calls for rectangles, ellipses, polylines, Bézier curves and step-based paths, string
 * drawing and measuring, and transforms. Unwrap hands back the native object underneath. Shapes
 * take a ColorBrush to fill or a ColorPen to stroke. In this document the SVG renderer wraps a
 * Translate between Save and Restore and otherwise draws in surface coordinates. Callers that add
 * transforms can pair them with Save and Restore in the same way.
 */
using System;
using System.Drawing;
namespace TalviMex.Drawing
{
	/// <summary>
	/// Defines an application-friendly wrapping to a graphics class.
	/// </summary>
	/// <remarks>Normally it would not be necessary to implement this interface outside TalviMex Studio.</remarks>
	public interface IGraphics : IDisposable
	{
		float Dpi { get ; }
		RectangleF ClipBounds { get ; }

		void Save();
		void SaveAndClip(RectangleF bounds);
		void Restore();
		
		void Clear(Color color);
		void DrawString(string text, FontInfo font, ColorBrush brush, float x, float y, float width, StringOptions format);
		void DrawLine(ColorPen pen, float x1, float y1, float x2, float y2);
		void FillRectangle(ColorBrush brush, float x, float y, float width, float height);
		void FillRoundedRectangle(ColorBrush brush, float x, float y, float width, float height, float arcSize);
		void FillPolyline(ColorBrush brush, PointF[] points);
		void DrawPolyline(ColorPen pen, PointF[] points);
		void DrawBezier(ColorPen pen, PointF point1, PointF point2, PointF point3, PointF point4);
		void FillBezier(ColorBrush brush, PointF point1, PointF point2, PointF point3, PointF point4);
		RectangleF DrawPath(ColorPen pen, PathStep[] steps, bool closed);
		RectangleF FillPath(ColorBrush brush, PathStep[] steps);
		void DrawRectangle(ColorPen pen, float x, float y, float width, float height);
		void DrawRoundedRectangle(ColorPen pen, float x, float y, float width, float height, float arcSize);
		void FillEllipse(ColorBrush brush, float x, float y, float width, float height);
		void DrawEllipse(ColorPen pen, float x, float y, float width, float height);
		void DrawImage(IBitmap bmp, RectangleF destRect, RectangleF srcRect);
		
		SizeF MeasureString(string text, FontInfo font, float width, StringOptions format);
		
		void Translate(float x, float y);
		void Scale(float scaleX, float scaleY);
		void Rotate(float degrees);
		
		T Unwrap<T>() where T : class;
	}
}
