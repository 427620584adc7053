/*
 * Writes latitude and longitude as comma-joined decimal degrees with seven decimals in invariant
 * culture, ignoring the given provider.
 */
using System.Runtime.CompilerServices;

namespace Zalvedor.Core.Geo.Formatting
{
    internal sealed class InvariantPositionFormat : IPositionFormat
    {
        public string Format(double lat, double lon, System.IFormatProvider formatProvider)
        {
            return System.FormattableString.Invariant($"{lat:F7},{lon:F7}");
        }
    }
}
