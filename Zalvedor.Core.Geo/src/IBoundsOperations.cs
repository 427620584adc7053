using System.Runtime.CompilerServices;

namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// Provides an abstract interface for providing group boundary operations against a point primitive
    /// But which are independent of the coordinate system used
    /// </summary>
    /// <typeparam name="T">It is often pertinent to supply a lightweight ValueType primitive, although it could be a reference type</typeparam>
    public interface IBoundsOperations<T> where T : struct
    {
        /// <summary>
        /// Returns if the Point falls within the Bounding Box
        /// </summary>
        /// <param name="min">The minimum point of the geo bounds</param>
        /// <param name="max">The maximum point of the geo bounds</param>
        /// <param name="pt">The point in question</param>
        /// <returns></returns>
        bool Within(T min, T max, T pt);

        /// <summary>
        /// snaps the point to the specified bounding box
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="pt"></param>
        void Clip(T min, T max, ref T pt);

        /// <summary>
        /// Clips an array of points to the specified bounding box
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="pts"></param>
        void Clip(T min, T max, T[] pts);

        /// <summary>
        /// Destructures the point into the constituent components (note that for geodetic points the components will the latitude, and longitude)
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        void DeconstructPoint(T pt, out double x, out double y);
        /// <summary>
        /// Provides the minimum bounds that encompass all the passed points
        /// </summary>
        /// <param name="pMin"></param>
        /// <param name="pMax"></param>
        /// <param name="pts"></param>
        void CreateFromPoints(out T pMin, out T pMax, ReadOnlySpan<T> pts);

        /// <summary>
        /// Gets the centroid of the bounding box using the given coordinate system (which is essentially just a linear interpolation)
        /// </summary>
        /// <param name="pMin"></param>
        /// <param name="pMax"></param>
        /// <returns></returns>
        T Centre(T pMin, T pMax);
        /// <summary>
        /// Returns true of two bounding boxes intersect
        /// </summary>
        /// <param name="pMin1"></param>
        /// <param name="pMax1"></param>
        /// <param name="pMin2"></param>
        /// <param name="pMax2"></param>
        /// <returns></returns>
        bool Intersects(T pMin1, T pMax1, T pMin2, T pMax2);

        /// <summary>
        /// Returns the missing corners of a rectangle given two opposing corners
        /// This matters particularly for geodetic bounding boxes since the order (south to north)
        /// in which the points are supplied will cause some significant differences in the
        /// final envelope.
        /// </summary>
        /// <param name="p0"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
        void OppositeCorners(T p0, T p1, out T p2, out T p3);

        /// <summary>
        /// Expands a bounding box by the given size in each direction - for geodetic bounds be sure to only provide the latitude and longitude
        /// </summary>
        /// <param name="pMin"></param>
        /// <param name="pMax"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        Bounds<T> Expand(T pMin, T pMax, T size);
        /// <summary>
        /// Creates a point
        /// </summary>
        /// <param name="x">For geodetic points this is a latitude</param>
        /// <param name="y">Again this is for geodetic points, and is a longitude</param>
        /// <param name="point"></param>
        void CreatePoint(double x, double y, out T point);
    }

}
