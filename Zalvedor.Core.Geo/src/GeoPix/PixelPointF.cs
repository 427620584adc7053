using System;
using System.Globalization;

namespace Zalvedor.Core.Geo.GeoPix
{
    /// <summary>
    /// A mutable struct with public fields, so copies do not share changes.
    /// </summary>
    public struct PixelPointF : IEquatable<PixelPointF>
    {
        public float _x;
        public float _y;
        public PixelPointF(float x, float y)
        {
            _x = x;
            _y = y;
        }
        
        /// <summary>
        /// Construct floating point pixel from point.
        /// </summary>
        /// <param name="pt">PixelPoint</param>
        public PixelPointF(PixelPoint pt)
        {
            // float holds ints exactly only up to 16777216, so larger coordinates are rounded.
            _x = pt._x;
            _y = pt._y;
        }
        
        /// <summary>
        /// Determine if this is different from another pixel location, assessed in respect of a tolerance.
        /// </summary>
        /// <param name="pt">Other pixel location</param>
        /// <param name="tolerance">Tolerance</param>
        /// <returns>True if distinct</returns>
        public bool Distinct(PixelPointF pt, double tolerance)
        {
            // Each axis is tested on its own, a square rather than a circle. For example, offsets
            // of 3 and 3 with tolerance 3 are not distinct.
            var dist = new PixelSizeF(this, pt);

            return Math.Abs(dist._width) > tolerance || Math.Abs(dist._height) > tolerance;
        }

        /// <summary>
        /// Offset the point by a size.
        /// </summary>
        /// <param name="size">Size</param>
        /// <returns>A new pixel point</returns>
        public PixelPointF Offset(in PixelSizeF size)
        {
            return new PixelPointF(_x + size._width, _y + size._height);
        }
        public override string ToString()
        {
            // Invariant culture, so the decimal separator is always '.'.
            return string.Format(CultureInfo.InvariantCulture, "({0},{1})", _x, _y);
        }

        #region Equality operators
        
        public override bool Equals(object obj)
        {
            return obj is PixelPointF && (this == (PixelPointF) obj);
        }

        public override int GetHashCode()
        {
            // XOR makes (a,b) and (b,a) hash the same.
            return _x.GetHashCode()^_y.GetHashCode();
        }
        
        public bool Equals(PixelPointF other)
        {
            return this == other;
        }
        
        public double SquaredDistanceTo(PixelPointF other)
        {
            // Differences are taken in float before the result widens to double.
            float dx = other._x - _x;
            float dy = other._y - _y;
            return (dx * dx) + (dy * dy);
        }
        
        /// <summary>
        /// Distance between pixel points.
        /// </summary>
        /// <param name="other">Other point</param>
        /// <returns>Distance</returns>
        public double DistanceTo(PixelPointF other)
        {
            return Math.Sqrt(SquaredDistanceTo(other));
        }
        
        public static bool operator ==(PixelPointF x, PixelPointF y)
        {
            // Exact float equality with no tolerance. Use Distinct for a tolerant comparison.
            return (x._x == y._x) && (x._y == y._y);
        }

        public static bool operator !=(PixelPointF x, PixelPointF y)
        {
            return !(x==y);
        }

        /// <summary>
        /// Negation operator.
        /// </summary>
        /// <param name="x">Value</param>
        /// <returns>-x</returns>
        public static PixelPointF operator -(PixelPointF x)
        {
            return new PixelPointF(-x._x, -x._y);
        }
        /// <summary>
        /// Addition operator.
        /// </summary>
        /// <param name="a">LHS</param>
        /// <param name="b">RHS</param>
        /// <returns>a+b</returns>
        public static PixelPointF operator +(PixelPointF a, PixelPointF b)
        {
            return new PixelPointF(a._x + b._x, a._y + b._y);
        }

        /// <summary>
        /// Subtraction operator.
        /// </summary>
        /// <param name="a">LHS</param>
        /// <param name="b">RHS</param>
        /// <returns>a-b</returns>
        public static PixelPointF operator -(PixelPointF a, PixelPointF b)
        {
            return a + -b;
        }
        
        /// <summary>
        /// Converting constructor.
        /// </summary>
        /// <param name="pixelPoint">Pixel point</param>
        /// <returns>A floating point equivalent</returns>
        public static implicit operator PixelPointF(PixelPoint pixelPoint)
        {
            // Implicit, so a PixelPoint can be passed wherever a PixelPointF is expected. The same
            // float precision limit applies.
            return new PixelPointF(pixelPoint._x, pixelPoint._y);
        }
        
        #endregion
        
        public void Deconstruct(out float x, out float y)
        {
            x = _x;
            y = _y;
        }
    }
}
