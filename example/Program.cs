// Reads NMEA sentences from the file named as the argument (stdin when none), prints each parsed
// message, and for each position the great-circle distance and bearing from the previous fix.
using Zalvedor.Core.Geo;
using Zalvedor.Nautical.Nmea;

using var input = args.Length > 0 ? new StreamReader(args[0]) : new StreamReader(Console.OpenStandardInput());
GeoPoint? previous = null;
string? line;
while ((line = input.ReadLine()) != null)
{
    if (string.IsNullOrWhiteSpace(line))
        continue;
    if (!NmeaParser.Shared.TryParse(line.AsSpan(), out var message))
    {
        Console.WriteLine($"not parsed: {line}");
        continue;
    }

    Console.WriteLine(message);
    if (message is IPositionMessage position)
    {
        var fix = GeoPoint.FromGeodetic(position.Latitude, position.Longitude);
        if (previous is GeoPoint from)
        {
            var measurement = Measure.GC.GetMeasurement(from, fix, MeasureKind.Everything);
            Console.WriteLine($"  {measurement.Distance} from the previous fix, initial bearing {measurement.StartBearing}");
        }
        previous = fix;
    }
}
