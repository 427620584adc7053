// ReSharper disable ArrangeAccessorOwnerBody
// ReSharper disable ArrangeObjectCreationWhenTypeEvident
// ReSharper disable InconsistentNaming

namespace Zalvedor.Core.Geo
{
    /// <summary>
    ///  Struct containing the distance between two positions, and the bearing at start and end.
    /// </summary>
    public readonly struct Measurement
    {
        /// <summary>
        /// With a distance only, both bearings are Bearing.Invalid.
        /// </summary>
        public Measurement(Distance distance)
            : this(distance, Bearing.Invalid) { }

        /// <summary>
        /// The one bearing is used for both the start and the end.
        /// </summary>
        public Measurement(Distance distance, Bearing brg1) : this(distance, brg1, brg1) { }

        public Measurement(Distance distance, Bearing brg1, Bearing brg2)
        {
            Distance = distance;
            StartBearing = brg1;
            EndBearing = brg2;
        }

        public Distance Distance { get; }

        public Bearing StartBearing { get; }
        public Bearing EndBearing { get; }

        public void Deconstruct(out Distance distance, out Bearing startBearing, out Bearing endBearing)
        {
            distance = Distance;
            startBearing = StartBearing;
            endBearing = EndBearing;
        }

        public override string ToString()
        {
            return $"{Distance} {StartBearing}-{EndBearing}";
        }
    }
}
