namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// An enumeration for whether a crossing is eastward of westward
    /// </summary>
    public enum CrossingDirection
    {
        /// <summary>
        /// None is the default value and means no crossing.
        /// </summary>
        None, East, West
    }

}
