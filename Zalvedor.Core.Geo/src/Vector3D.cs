/*
 * Immutable three-component double vector, the 3D form of Vector2D: length, normalisation, exact
 * component equality and a one-decimal invariant text form.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Zalvedor.Core.Geo
{
    public readonly struct Vector3D : IVector3D<double>, IEquatable<Vector3D>
    {
        /// <summary>
        /// All three components are NaN; because Equals uses ==, Invalid compares unequal to every
        /// vector, itself included.
        /// </summary>
        public static Vector3D Invalid = new Vector3D(double.NaN, double.NaN, double.NaN);

        private readonly double _x;
        private readonly double _y;
        private readonly double _z;

        public Vector3D(IVector3D<double> vec)
        {
            _x = vec.X;
            _y = vec.Y;
            _z = vec.Z;
        }
        
        public Vector3D(double x, double y, double z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        /// <inheritdoc />
        public double X => _x;

        /// <inheritdoc />
        public double Y => _y;
        /// <inheritdoc />
        public double Z => _z;
        /// <inheritdoc />
        public double Length => Math.Sqrt(_x * _x + _y * _y + _z * _z);

        /// <inheritdoc />
        public Vector3D Normalised()
        {
            var length = Length;

            // Below length 1e-7 the vector is returned as is, avoiding division by zero; for
            // example (2,3,6) has length 7 and becomes (2/7,3/7,6/7).
            return length < 1e-7 ? this : new Vector3D(_x / length, _y / length, _z / length);
        }

        public bool Equals(Vector3D other)
        {
            return X == other.X && Y == other.Y && Z == other.Z;
        }

        public override string ToString()
        {
            // Each component is written with one decimal in invariant culture, so (1,0.04,-2.5)
            // gives "1.0,0.0,-2.5".
            return
                $"{X.ToString("F1", CultureInfo.InvariantCulture)},{Y.ToString("F1", CultureInfo.InvariantCulture)},{Z.ToString("F1", CultureInfo.InvariantCulture)}";
        }

        public override bool Equals(object obj)
        {
            return obj is Vector3D && Equals((Vector3D) obj);
        }

        public override int GetHashCode()
        {
            // Weights each component differently, so vectors with swapped components, such as
            // (1,2,3) and (3,2,1), usually hash differently.
            return _x.GetHashCode() * 397 + _y.GetHashCode() * 37 + _z.GetHashCode();
        }
        /// <summary>
        /// Allocates a fresh array on every read.
        /// </summary>
        public double[] Components => new double[] { _x, _y, _z };
    }
}
