namespace Zalvedor.Core.Geo.SpatialIndexing
{
    /// <summary>
    /// An interface for types that have envelope geometry
    /// </summary>
    public interface ISpatialData
    {
        /// <summary>
        /// Gets the envelope of the geometry
        /// </summary>
        Envelope Envelope { get; }
    }
    /// <summary>
    /// Distinguished and subclassed primitively with a key, which is useful for indexing (geo)spatial data
    /// </summary>
    /// <typeparam name="TKey">The reference by which this object is sorted within the spatial index</typeparam>
    [Obsolete("This is no longer needed, use ISpatialData")]
    public interface ISpatialData<TKey> : ISpatialData
    {
        /// <summary>
        /// Gets a reference for whatever this object represents
        /// </summary>
        TKey Key { get; }
    }
}
