/*
 * Accumulates a formatted position in a StringBuilder, writing numbers either with fixed decimals
 * or with zero-padded patterns chosen by precision. The format strings are built once in the
 * static constructor and shared by every builder.
 */
using System.Text;

namespace Zalvedor.Core.Geo.Formatting
{
    /// <summary>
    /// Must be created through the constructor: a default instance has a null StringBuilder and a
    /// null FormatInfo, so any append fails.
    /// </summary>
    public struct PositionBuilder
    {
        // doubles will be formatted using the "Fx" string, where x is the
        // precision variable.
        private System.IFormatProvider _fp;
        private StringBuilder _sb;
        private readonly PositionFormatInfo _formatInfo;
        private int _precision;
        private string _pfs;
        private bool _zeroPad;

        public readonly PositionFormatInfo FormatInfo { get { return _formatInfo; } }

        public PositionBuilder(System.IFormatProvider fp, PositionFormatInfo pfi, int precision, bool zeroPad)
        {
            // A null provider falls back to the current culture, so the decimal separator then
            // follows the thread's culture.
            _fp = fp ?? System.Globalization.CultureInfo.CurrentCulture;
            _formatInfo = pfi;
            _precision = precision;
            _pfs = PrecisionFormat(precision);
            _zeroPad = zeroPad;
            _sb = new StringBuilder(50);
        }

        public void Append(string literal) => _sb.Append(literal);

        public void LatCardinal(double lat) => Append(lat >= 0 ? FormatInfo.North : FormatInfo.South);

        public void LonCardinal(double lon) => Append(lon >= 0 ? FormatInfo.East : FormatInfo.West);

        public void ThreeDigits(int val) => Append(_zeroPad ? val.ToString(@"000", _fp) : val.ToString(_fp));

        /// <summary>
        /// With zero padding, the integer part gets at least three digits plus precision decimals:
        /// 5.5 at precision 2 uses "000.00" and gives 005.50. Without padding, "F2" gives 5.50.
        /// </summary>
        public void ThreeDigits(double val) => Append(_zeroPad ? val.ToString(Z3Format(), _fp) : val.ToString(_pfs, _fp));

        public void TwoDigits(int val) => Append(_zeroPad ? val.ToString(@"00", _fp) : val.ToString(_fp));

        public void TwoDigits(double val) => Append(_zeroPad ? val.ToString(Z2Format(), _fp) : val.ToString(_pfs, _fp));

        public override string ToString() => _sb.ToString();

        // Precision using an interned static table (since they are a fixed set of
        // strings) to avoid redundant allocation.

        private string Z2Format()
        {
            if (_precision == 0)
            {
                return @"00";
            }

            // Index precision-1 holds "00." followed by precision zeros, so precision 3 gives
            // "00.000". Precision 0 returns "00" with no decimal point. The table covers
            // precisions 1 to 8.
            return _formats_pad2[_precision - 1];
        }

        private string Z3Format()
        {
            if (_precision == 0)
            {
                return "000";
            }

            return _formats_pad3[_precision - 1];
        }

        private static string PrecisionFormat(int precision)
        {
            // Precisions past the cached F0–F8 entries get a format string built on each call.
            if (precision >= _precisionFormatStrings.Length)
            {
                return @"F" + precision.ToString();
            }

            return _precisionFormatStrings[precision];
        }

        private static string[] _formats_pad2;
        private static string[] _formats_pad3;

        static PositionBuilder()
        {
            _precisionFormatStrings = new string[] { "F0", "F1", "F2", "F3", "F4", "F5", "F6", "F7", "F8" };

            int maxPrecision = 8;
            _formats_pad2 = new string[maxPrecision];
            _formats_pad3 = new string[maxPrecision];

            for (int precision = 0; precision < maxPrecision; precision++)
            {
                // Uses precision+1 zeros because slot i serves precision i+1.
                string decimals = new string('0', precision + 1);
                _formats_pad2[precision] = string.Intern("00." + decimals);
                _formats_pad3[precision] = string.Intern("000." + decimals);
            }
        }

        private static string[] _precisionFormatStrings;
    }
}
