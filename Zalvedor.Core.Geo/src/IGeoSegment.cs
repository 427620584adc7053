namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// An object with a start, and end 
    /// </summary>
    public interface IGeoSegment
    {
        /// <summary>
        /// The first point of the line
        /// </summary>
        GeoPoint Start { get; }

        /// <summary>
        /// The last point of the line
        /// i.e. In a path it is the starting point for the next line to follow
        /// </summary>
        GeoPoint End { get; }
    }

}
