/*
 * Extension methods turn any ILatLon value, read as latitude and longitude in degrees, into a
 * GeoPoint or an SPoint.
 */
namespace Zalvedor.Core.Geo
{
    public static class PositionExtensions
    {
        public static GeoPoint ToGeoPoint<T>(this T point)  where T : ILatLon
        {
            return GeoPoint.FromGeodetic(point.Latitude, point.Longitude);
        }
        
        public static SPoint ToSPoint<T>(this T point) where T : ILatLon
        {
            return SPoint.FromDegs(point.Latitude, point.Longitude);
        }
    }
}
