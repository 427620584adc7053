using System;
using System.ComponentModel;
using System.Globalization;
using Zalvedor.Core.Geo.Formatting;
using System.Runtime.CompilerServices;

// ReSharper disable ArrangeAccessorOwnerBody

// ReSharper disable ArrangeObjectCreationWhenTypeEvident
// ReSharper disable ArrangeTrailingCommaInMultilineLists
// ReSharper disable InconsistentNaming

namespace Zalvedor.Core.Geo
{

    [TypeConverter(typeof(SPointConverter))]
    public readonly struct SPoint : IEquatable<SPoint>, IFormattable, ILatLon
    {
        /// <summary>
        /// Both values are degrees × 1e7 held as int. For example, 51.5° is stored as 515000000, so
        /// the resolution is 1e-7 degree.
        /// </summary>
        private readonly int _lat;
        private readonly int _lon;
        
        public SPoint(GeoPoint geoPoint)
        {
            // Rounded as COMF does for the other constructors; an invalid point keeps the
            // int.MinValue mark.
            _lat = geoPoint.IsValid ? (int)Math.Round(geoPoint.LatGeodetic.Degrees * COMF.Value, MidpointRounding.AwayFromZero) : int.MinValue;
            _lon = geoPoint.IsValid ? (int)Math.Round(geoPoint.Lon.Degrees * COMF.Value, MidpointRounding.AwayFromZero) : int.MinValue;
        }

        public static SPoint Parse(string s)
        {
            // Expects "lat,lon" in invariant-culture decimal degrees. Input without a comma throws
            // IndexOutOfRangeException, and parts after the second are ignored.
            var parts = s.Split(',');
            var lat = double.Parse(parts[0], CultureInfo.InvariantCulture);
            var lon = double.Parse(parts[1], CultureInfo.InvariantCulture);
            return FromDegs(lat, lon);

        }

        /// <summary>
        /// SPoint location constructor specifying units.
        /// </summary>
        /// <param name="latGeodetic">Geodetic latitude of location.</param>
        /// <param name="lon">Longitude of location.</param>
        /// <param name="units">The units type of value parameters</param>
        public SPoint(double latGeodetic, double lon, AngleUnits units)
        {
            _lat = COMF.LatFromExtern(latGeodetic, units);
            _lon = COMF.LonFromExtern(lon, units);
        }

        /// <summary>
        /// Internal Spatial Coding Position constructor.  Note that this
        /// constructor sidesteps error checking that would result in illegal
        /// positions.
        /// </summary>
        /// <param name="internalLat">Internal latitude value.</param>
        /// <param name="internalLon">Internal longitude value.</param>
        public SPoint(int internalLat, int internalLon)
        {
            // Raw stored units, with no range checking.
            _lat = internalLat;
            _lon = internalLon;
        }

        /// <summary>
        /// SPoint location factory from degrees.
        /// </summary>
        /// <param name="latGeodetic">Geodetic latitude of location.</param>
        /// <param name="lon">Longitude of location.</param>
        public static SPoint FromDegs(double latGeodetic, double lon)
        {
            return new SPoint(latGeodetic, lon, AngleUnits.Degs);
        }

        /// <summary>
        /// Convert this spatial position to one based on a generalised datum.
        /// </summary>
        /// <returns>Spatial position using the default datum.</returns>
        public GeoPoint ToGeoPoint()
        {
            // A latitude of int.MinValue marks an invalid point. Only the latitude is checked.
            if (_lat == int.MinValue)
            {
                return GeoPoint.Invalid;
            }

            const double unitFactor = COMF.Value;

            return GeoPoint.FromGeodetic(_lat / unitFactor, _lon / unitFactor);
        }

        /// <summary>
        ///   Get the internal latitude value.
        /// </summary>
        public int GeodeticLatICU => _lat;

        /// <summary>
        ///   Get the internal longitude value.
        /// </summary>
        public int LonICU => _lon;

        public double GeodeticLatDegs => _lat / 1e7;

        public double LonDegs => _lon / 1e7;

        /// <summary>
        /// Return Longitude.
        /// </summary>
        public Angle Lon => Angle.Degree * LonDegs;

        public Angle LatGeodetic => Angle.Degree * GeodeticLatDegs;

        /// <summary>
        ///   Compare spatial positions of two SPointS.
        /// </summary>
        /// <param name="p">SPointe</param>
        /// <param name="tolerance">Tolerance (accepts invalid for exact match).</param>
        /// <returns>True if distinct.</returns>
        public bool Distinct(SPoint p, Distance tolerance)
        {
            // Equal points, including ones at -180° and +180° longitude, are never distinct.
            if (Equals(p))
            {
                return false;
            }

            if (!tolerance.IsValid || tolerance == Distance.Zero)
            {
                return !Equals(p);
            }

            const double unitFactor = COMF.Value;

            // One nautical mile spans one minute of latitude (1/60°). For example, a 1 NM
            // tolerance is (int)(1e7 / 60) = 166666 units.
            int nmToleranceInSPLatUnits = (int)(unitFactor * tolerance.Value(Distance.Units.NauticalMiles) * 1d / 60d);

            int latDiff = _lat - p._lat;

            // Latitude difference alone beyond tolerance is enough to be distinct, so the later
            // maths is skipped.
            if (latDiff > nmToleranceInSPLatUnits || latDiff < -nmToleranceInSPLatUnits)
            {
                return true;
            }

            // long avoids int overflow, then the difference is wrapped the short way across ±180°.
            // For example, 179° and -179° give raw 3580000000, which becomes -20000000 (2°).
            long rawLonDiff = (long)_lon - p._lon;

            long lonDiff = rawLonDiff > COMF.MaxLon
                ? rawLonDiff - COMF.MaxLonRange
                : (rawLonDiff < -COMF.MaxLon ? rawLonDiff + COMF.MaxLonRange : rawLonDiff);

            // This takes the larger absolute latitude, not a mean, so the cosine below is the
            // smaller of the two points' values.
            int maxAbsLat = System.Math.Max(System.Math.Abs(_lat), System.Math.Abs(p._lat));

            // Below 60° (600000000 units) cos is at least 0.5, so a longitude difference over
            // twice the tolerance is already too far on the ground.
            if (maxAbsLat < 600000000)
            {
                // After wrapping lonDiff is within ±1800000000, so it fits in int.
                int halfLonDiff = (int)lonDiff / 2;

                if (halfLonDiff > nmToleranceInSPLatUnits || halfLonDiff < -nmToleranceInSPLatUnits)
                {
                    return true;
                }
            }

            double squaredLatDiff = MathX.Sqr(latDiff);
            double squaredLonDiff = MathX.Sqr(lonDiff);

            double squaredTolerance = MathX.Sqr(nmToleranceInSPLatUnits);

            // cos² ≤ 1, so if the unscaled sum is within tolerance, the scaled sum is too.
            if (squaredLatDiff + squaredLonDiff <= squaredTolerance)
            {
                return false;
            }

            double cos = System.Math.Cos(MathX.Rad(maxAbsLat / unitFactor));

            // Longitude is shrunk by cos(latitude) for a flat approximation of ground distance.
            return (squaredLatDiff + MathX.Sqr(cos) * squaredLonDiff) > squaredTolerance;
        }



        public override bool Equals(object? o)
        {
            return o is SPoint && Equals((SPoint)o);
        }

        public bool Equals(SPoint other)
        {
            return this == other;
        }


        public override int GetHashCode()
        {
            // -180° and +180° are the same meridian, folded the same way as ==, so equal points
            // hash alike.
            int lon = _lon == -COMF.MaxLon ? COMF.MaxLon : _lon;

            return _lat * 397 ^ lon;
        }

        public static bool operator ==(SPoint l, SPoint r)
        {
            // -180° and +180° longitude compare equal.
            int leftLon = l._lon == -COMF.MaxLon ? COMF.MaxLon : l._lon;

            int rightLon = r._lon == -COMF.MaxLon ? COMF.MaxLon : r._lon;

            return l._lat == r._lat && leftLon == rightLon;
        }

        public static bool operator !=(SPoint l, SPoint r)
        {
            return !(l == r);
        }

        public override string ToString()
        {
            return PositionFormat.Format(PositionFormat.Invariant, this);
        }

        string IFormattable.ToString(string? format, IFormatProvider? provider)
        {
            // A null or empty format uses the invariant position format.
            if (string.IsNullOrEmpty(format))
            {
                return ToString();
            }

            return PositionFormatString.ToStringHelper(this, format!, provider);
        }

        double ILatLon.Latitude => GeodeticLatDegs;
        double ILatLon.Longitude => LonDegs;
    }
}
