/*
 * Holds the suffixes, separator and hemisphere letters that position formatters place between
 * numbers. Instances come only from the two factories or from the shared Default.
 */
namespace Zalvedor.Core.Geo.Formatting
{
    public class PositionFormatInfo
    {
        private PositionFormatInfo() { }

        public string DegreeSuffix { get; set; } = @"° ";
        public string MinuteSuffix { get; set; } = @"' ";
        public string SecondSuffix { get; set; } = @""" ";
        public string LatLonSeparator { get; set; } = @", ";
        public string North { get; set; } = @"N";
        public string South { get; set; } = @"S";
        public string East { get; set; } = @"E";
        public string West { get; set; } = @"W";

        public static PositionFormatInfo CreateDefault() => new PositionFormatInfo();
        public static PositionFormatInfo CreateFancy() => new PositionFormatInfo() { MinuteSuffix = @"′ ", SecondSuffix = @"″ " };

        /// <summary>
        /// Settable and shared: a formatter built with no format info reads this on every Format
        /// call.
        /// </summary>
        public static PositionFormatInfo Default { get; set; } = CreateDefault();
    }
}
