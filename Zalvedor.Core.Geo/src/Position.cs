using System;

namespace Zalvedor.Core.Geo
{
    /// <summary> Provides the minimum required member(s) to describe a geographic position.
    /// </summary>
    public interface ILatLon
    {
        double Latitude { get; }
        double Longitude { get; }
    }

    /// <summary> Provides the required member(s) for formatting a geographic position.
    /// </summary>
    public interface IPositionFormat
    {
        /// <summary>
        /// Takes latitude and longitude in degrees, plus a provider for culture-specific number
        /// formatting.
        /// </summary>
        string Format(double latDegs, double lonDegs, IFormatProvider formatProvider);
    }

    /// <summary>
    /// Selects which kind of latitude a value is, since geodetic, geocentric and parametric values
    /// differ.
    /// </summary>
    public enum LatitudeType
    {
        Geodetic,
        Geocentric,
        Parametric
    }
}
