/*
 * Immutable two-component double vector with length, normalisation, exact component equality and a
 * one-decimal invariant text form.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Zalvedor.Core.Geo
{
    public readonly struct Vector2D : IVector2D<double>, IEquatable<Vector2D>
    {
        /// <summary>
        /// Both components are NaN, and Equals compares with ==, so Invalid never equals anything,
        /// not even itself.
        /// </summary>
        public static Vector2D Invalid = new(double.NaN, double.NaN);
        
        private readonly double _x;
        private readonly double _y;  

        public Vector2D(IVector2D<double> vec)
        {
            _x = vec.X;
            _y = vec.Y;

        }
        
        public Vector2D(double x, double y)
        {
            _x = x;
            _y = y;
        }

        /// <inheritdoc />
        public double X => _x;

        /// <inheritdoc />
        public double Y => _y;

        /// <inheritdoc />
        public double Length => Math.Sqrt(_x * _x + _y * _y);

        public Vector2D Normalised()
        {
            var length = Length;

            // Vectors shorter than 1e-7, including zero, come back unchanged, which avoids
            // dividing by zero; for example (3,4) has length 5 and becomes (0.6,0.8).
            return length < 1e-7 ? this : new Vector2D(_x / length, _y / length);
        }

        public bool Equals(Vector2D other)
        {
            return X == other.X && Y == other.Y;
        }

        public override string ToString()
        {
            // Invariant culture with one decimal, so (2.06,-3) prints as "2.1,-3.0" on any
            // machine.
            return
                $"{X.ToString("F1", CultureInfo.InvariantCulture)},{Y.ToString("F1", CultureInfo.InvariantCulture)}";
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2D && Equals((Vector2D) obj);
        }

        public override int GetHashCode()
        {
            return _x.GetHashCode() * 397 + _y.GetHashCode() * 37;
        }

        /// <summary>
        /// A new array is allocated on each read, so callers may change it without affecting the
        /// vector.
        /// </summary>
        public double[] Components => new double[] {_x, _y};

    }
}
