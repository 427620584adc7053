/*
 * Lets the component model turn strings into SPoint or GeoPoint values and back. The generic base
 * handles trimming, empty text and the string target type. Each sealed subclass supplies only how
 * to build a point from degrees and how to parse text.
 */
using System;
using System.ComponentModel;
using System.Resources;

namespace Zalvedor.Core.Geo.Formatting
{
    internal sealed class SPointConverter : PointConverter<SPoint>
    {
        protected override SPoint Create(double lat, double lon) => SPoint.FromDegs(lat, lon);

        protected override bool TryParse(string text, out SPoint t)
        {
            // SPoint.Parse reports failure by throwing; any exception becomes a false result, so
            // ConvertFrom raises its own ArgumentException.
            try
            {
                t = SPoint.Parse(text);
                return true;
            }
            catch
            {
                t = default;
                return false;
            }
        }
    }

    internal sealed class GeoPointConverter : PointConverter<GeoPoint>
    {
        protected override GeoPoint Create(double lat, double lon) => GeoPoint.FromGeodetic(lat, lon, AngleUnits.Degs);

        /// <summary>
        /// Passes a CharacterSubstitutionTable built with the AcceptsAnything table type to the
        /// parser.
        /// </summary>
        protected override bool TryParse(string text, out GeoPoint t) => GeoPoint.TryParse(text, out t, new CharacterSubstitutionTable(CharacterSubstitutionTable.CharacterTableType.AcceptsAnything));
    }

    internal abstract class PointConverter<T> : TypeConverter where T : ILatLon
    {
        protected abstract T Create(double lat, double lon);

        protected abstract bool TryParse(string text, out T t);

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string s)
            {
                // Empty or whitespace-only text converts to null rather than to a point; any other
                // text must parse or the call throws.
                var trimmed = s.Trim();

                if (trimmed.Length == 0)
                {
                    return null;
                }
                else if (TryParse(trimmed, out T t))
                {
                    return t;
                }
                else
                {
                    throw new ArgumentException("Failed to parse point");
                }
            }

            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == null)
            {
                throw new ArgumentNullException(nameof(destinationType));
            }

            if (value is T v && destinationType == typeof(string))
            {
                // Only a T value going to string is handled here. It uses PositionFormat.Invariant
                // and passes no format provider, so the culture argument plays no part. Other
                // pairs fall through to the base TypeConverter.
                return PositionFormat.Format(PositionFormat.Invariant, v, null);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
