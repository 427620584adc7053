/*
 * Exposes a single shared RhumbMeasure instance through the static field Rhumb on Measure.
 */
namespace Zalvedor.Core.Geo;

public partial class Measure {
    public static readonly Measure Rhumb = new RhumbMeasure();
}
