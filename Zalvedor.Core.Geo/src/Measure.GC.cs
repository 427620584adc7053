/*
 * Exposes a single shared GCMeasure instance through the static field GC on Measure.
 */
namespace Zalvedor.Core.Geo;

public partial class Measure {
    public static readonly Measure GC = new GCMeasure();
}
