namespace Zalvedor.Core.Geo

{   [Flags]
    /// <summary>
    /// An enumeration of possible measure available on the <see cref="IGeoLine"/> interface
    /// </summary>
    public enum MeasureKind
    {
        /// <summary>
        /// No measures at all are provided
        /// </summary>
        None = 0,
        /// <summary>
        /// The length of the line
        /// </summary>
        Length = 1,
        /// <summary>
        /// The initial and final bearing of the line
        /// </summary>
        Bearings = 2,
        /// <summary>
        /// All are provided
        /// </summary>
        Everything = 3
    }
    /// <summary>
    /// Lines contain starts, and ends, and also have cached metrics for performance
    /// </summary>
    public interface IGeoLine:IGeoSegment
    {
        /// <summary>
        /// Provides an aggregates of speed measures associated with the line
        /// Whether they have values or not depends on the underlying data
        /// </summary>
        Measure Measure { get; }

    }

}
