using System.Numerics;
// ReSharper disable RedundantDefaultMemberInitializer
// ReSharper disable ArrangeObjectCreationWhenTypeEvident

namespace Zalvedor.Core.Geo
{
    /// <summary>
    /// This type defines a velocity = an easting speed and a northing speed.
    /// </summary>
    public readonly struct Velocity
    {
        /// <summary>
        /// Real is the north component and imaginary the east, both in m/s. Phase is then measured
        /// from north toward east, as a bearing is. For example, 3 east and 4 north gives magnitude
        /// 5.
        /// </summary>
        private readonly Complex _c;

        /// <summary>
        /// Constructor based on complex.
        /// </summary>
        /// <param name="complex">Complex value</param>
        public Velocity(Complex complex)
        {
            _c = complex;
        }

        /// <summary>
        /// Constructor from magnitude and direction.
        /// </summary>
        /// <param name="speed">Magnitude</param>
        /// <param name="direction">Direction</param>
        public Velocity(Speed speed, Bearing direction) : this(Complex.FromPolarCoordinates(speed.MetresPerSec,
            direction.ToRadians()))
        {
        }

        /// <summary>
        /// Constructor from components.
        /// </summary>
        /// <param name="eastComponent">East</param>
        /// <param name="northComponent">North</param>
        public Velocity(Speed eastComponent, Speed northComponent) : this(
            new Complex(northComponent.MetresPerSec, eastComponent.MetresPerSec))
        {
        }

        /// <summary>
        /// North component.
        /// </summary>
        /// <returns>North speed</returns>
        public Speed North => Speed.FromMetresPerSec(_c.Real);

        /// <summary>
        /// East component.
        /// </summary>
        /// <returns>East speed</returns>
        public Speed East => Speed.FromMetresPerSec(_c.Imaginary);

        /// <summary>
        /// Magnitude of speed.
        /// </summary>
        /// <returns>Speed</returns>
        public Speed Magnitude => Speed.FromMetresPerSec(_c.Magnitude);

        /// <summary>
        /// Direction.
        /// </summary>
        /// <returns>Bearing</returns>
        public Bearing Direction => Bearing.FromRadians(_c.Phase);

        /// <summary>
        /// Determine the component of this speed along a given bearing.
        /// </summary>
        /// <param name="brg">Bearing</param>
        /// <returns>Along speed</returns>
        public Speed Along(Bearing brg)
        {
            // A unit vector pointing along the bearing.
            Complex c2 = Complex.FromPolarCoordinates(1, brg.ToRadians());

            // The real part of conj(c)·c2 is north·cos + east·sin, the dot product. For example,
            // 10 m/s north gives 10 along 000 and 0 along 090.
            return Speed.FromMetresPerSec((Complex.Conjugate(_c) * c2).Real);
        }

        public static Velocity operator +(Velocity left, Velocity right)
        {
            return new Velocity(left._c + right._c);
        }

        public static Velocity operator -(Velocity left, Velocity right)
        {
            return new Velocity(left._c - right._c);
        }

        /// <summary>
        /// Complex product: magnitudes multiply and directions add, so a unit-magnitude right
        /// operand rotates the left one.
        /// </summary>
        public static Velocity operator *(Velocity left, Velocity right)
        {
            return new Velocity(left._c * right._c);
        }

        public override string ToString()
        {
            // Uses Speed's "kn:F1" format, for example "5.0 kn" followed by the direction.
            return $"{Magnitude:kn:F1} {Direction}";
        }
    }
}
