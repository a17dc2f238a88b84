namespace TalviMex.Drawing
{
	/// <summary>
	/// Defines the dash styles of a stroke.
	/// </summary>
	public enum StrokeStyle
	{
		/// <summary>
		/// Only Solid and Dash are produced by the SVG parser.
		/// </summary>
		Solid = 0,
		Dash = 1,
		Dot = 2,
		DashDot = 3,
		DashDotDot = 4,
		Custom = 5
	}
}
