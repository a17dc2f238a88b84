/*
 * Holds a mouse event's button, click count, wheel delta and position, all of which can be set
 * after construction.
 */
using System.Drawing;
using TalviMex.Drawing;

namespace TalviMex.Manager {
/// <summary>
/// Mouse input data with coordinates in floating-point drawing units.
/// </summary>
public class MouseEventOptions {
	public float X { get; set; }
	public float Y { get; set; }
	public MouseInputButtons Button { get; set; }
	public int Clicks { get; set; }
	public int Delta { get; set; }

	/// <summary>
	/// Built from X and Y on each read, so it follows later changes to them.
	/// </summary>
	public PointF Location {
		get {
			return new PointF(X, Y);
		}
	}
	public MouseEventOptions(MouseInputButtons Button, int Clicks, float X, float Y, int Delta) {
		this.X = X;
		this.Y = Y;
		this.Button = Button;
		this.Clicks = Clicks;
		this.Delta = Delta;
	}
	/// <summary>
	/// Sets Delta to 0, for events without wheel movement.
	/// </summary>
	public MouseEventOptions(MouseInputButtons Button, int Clicks, float X, float Y)
		: this(Button, Clicks, X, Y, 0) {
	}
}
}
