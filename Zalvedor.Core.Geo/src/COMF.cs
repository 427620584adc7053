using System;

namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// COMF is the integer unit used for angles instead of floating point.
    /// One COMF = 1/10000000th of a degree.
    /// </summary>
    public static class COMF
    {
        /// <summary>
        /// The Value is 10000000.
        /// </summary>
        public const int Value = 10000000;
        /// <summary>
        /// Equal to Value. The private copies below likewise equal their public counterparts.
        /// </summary>
        private const int COMF_VALUE = 10000000;        // one degree in COMF units

        /// <summary>
        /// The longitude limit: +/- 180 degrees.
        /// </summary>
        public const int MaxLon = 1800000000;
        /// <summary>
        /// The int64 limit for longitude is +/- 180
        /// </summary>
        public const long MaxLonInt64 = 1800000000L;
        private const int MAX_LON = 1800000000;

        /// <summary>
        /// The latitude limit: +/- 90 degrees.
        /// </summary>
        public const int MaxLat = 900000000;
        /// <summary>
        /// The int64 limit for latitude is +/- 90
        /// </summary>
        public const long MaxLatInt64 = 900000000;
        private const int MAX_LAT = 900000000;

        /// <summary>
        /// This is used for the meridional projection.
        /// The limit is +/- 214.7
        /// </summary>
        public const int MaxMeridionalLat = 2147000000;
        /// <summary>
        /// 214.7 degrees gives 2,147,000,000 units, just below int.MaxValue (2,147,483,647).
        /// </summary>
        private const int MAX_MER_LAT = 2147000000;

        /// <summary>
        /// The coordinate range is 360 degrees. This is the limit when using int64.
        /// </summary>
        public const long MaxLonRange = MaxLonInt64 + MaxLonInt64;
        
        /// <summary>
        /// Converts an angle into COMF units, wrapped towards the range +/- 180 degrees.
        /// </summary>
        /// <param name="lon">This value is converted to COMF</param>
        /// <param name="units">Indicates the units for the input angle</param>
        /// <returns>The conversion of the input angle. Constants in COMF.cs provide the limits</returns>
        public static int LonFromExtern(double lon, AngleUnits units)
        {
            lon = Angle.ConvertAngleToDegsFromUnit(units, lon);
            // Only one wrap is applied, so the result is within ±180 only for inputs within ±540.
            // Exactly ±180 is kept as is. For example, 190 becomes -170, which is -1,700,000,000
            // units.
            if (lon < -180.0)
            {
                lon += 360.0;
            }
            else if (lon > 180.0)
            {
                lon -= 360.0;
            }

            // Halves round away from zero, so 0.00000005 degrees becomes 1 unit and -0.00000005
            // becomes -1.
            return double.IsNaN(lon) ? int.MinValue : (int) Math.Round((lon*COMF.Value), MidpointRounding.AwayFromZero);
        }

        internal static int LatFromExtern(double lat, AngleUnits units)
        {
            lat = Angle.ConvertAngleToDegsFromUnit(units, lat);
            // Latitude is clamped, not wrapped. For example, 95 degrees gives 900,000,000 units.
            return double.IsNaN(lat) ? int.MinValue : (int) Math.Round(MathX.Limit(lat, -90.0, 90.0)*COMF.Value, MidpointRounding.AwayFromZero);
        }

        public static int MeridionalLatFromExtern(double lat, AngleUnits units)
        {
            lat = Angle.ConvertAngleToDegsFromUnit(units, lat);
            return (int) Math.Round(MathX.Limit(lat, -214.7, 214.7) * COMF.Value, MidpointRounding.AwayFromZero);
        }
    }
}
