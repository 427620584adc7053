namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// An abstract interface for indicating that an object has a geo-geometry
    /// associated with it, in this instance a cylindrical bounding box is provided
    /// </summary>
    public interface ISpatialObject
    {
        /// <summary>
        /// The geo-cylindrical bounding box
        /// </summary>
        CylRect BoundingBox { get; }
    }

}
