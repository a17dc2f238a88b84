namespace TalviMex.Controls
{
    /// <summary>
    /// A stroke from a start point to an end point.
    /// </summary>
    public class LineToDraw
    {
        public float StartX { get; set; }
        public float StartY { get; set; }
        public float EndX { get; set; }
        public float EndY { get; set; }
    }
}
