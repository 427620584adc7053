using System;

namespace Zalvedor.Core.Geo.GeoPix
{
    /// <summary>
    /// A mutable struct with public fields, so copies do not share changes.
    /// </summary>
    public struct PixelPoint : IEquatable<PixelPoint>
    {
        public int _x;
        public int _y;
        public PixelPoint(int x, int y)
        {
            _x = x;
            _y = y;
        }
        
        /// <summary>
        /// Magic PixelPoint that means in GeoPixContext.FromPixel indicates use current View's centre.
        /// </summary>
        public static PixelPoint CentreOfView => new(-1,-1);
        
        /// <summary>
        /// Construct a rounded pixel point from a floating point one.
        /// </summary>
        /// <param name="ptF">Location</param>
        public PixelPoint(PixelPointF ptF) :
            this(Convert.ToInt32(ptF._x), Convert.ToInt32(ptF._y))
        {
        }
        
        /// <summary>
        /// A new pixel point by offsetting a PixelPoint by a PixelSize 
        /// </summary>
        /// <param name="size">Pixel Size</param>
        /// <returns>Offset pixel point</returns>
        public PixelPoint Offset(in PixelSize size)
        {
            return new PixelPoint(_x + size._width, _y + size._height);
        }

        public override string ToString()
        {
            return $"{_x},{_y}";
        }

        #region Equality operators

        public override bool Equals(object obj)
        {
            return obj is PixelPoint && (this == (PixelPoint) obj);
        }

        public override int GetHashCode()
        {
            // The multiplier keeps (a,b) and (b,a) from always hashing alike.
            return (_x.GetHashCode()*297)^_y.GetHashCode();
        }

        public bool Equals(PixelPoint other)
        {
            return this == other;
        }

        public static bool operator ==(PixelPoint x, PixelPoint y)
        {
            return (x._x == y._x) && (x._y == y._y);
        }

        public static bool operator !=(PixelPoint x, PixelPoint y)
        {
            return !(x==y);
        }
        ///<summary>
        /// Addition operator.
        ///</summary>
        public static PixelPoint operator +(PixelPoint a, PixelPoint b)
        {
            return new PixelPoint(a._x + b._x, a._y + b._y);
        }
        ///<summary>
        /// Subtraction operator.
        ///</summary>
        public static PixelPoint operator -(PixelPoint a, PixelPoint b)
        {
            // Implemented as adding the negation.
            return a + -b;
        }
        ///<summary>
        /// Negation operator.
        ///</summary>
        public static PixelPoint operator -(PixelPoint x)
        {
            return new PixelPoint(-x._x, -x._y);
        }
           
        #endregion
    }
}
