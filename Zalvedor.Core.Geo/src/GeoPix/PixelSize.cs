/*
 * Integer width and height with value equality, scaling by an integer, and an implicit conversion
 * to a rectangle anchored at the origin.
 */
using System;

namespace Zalvedor.Core.Geo.GeoPix
{
    public struct PixelSize : IEquatable<PixelSize>
    {
        public int _width;
        public int _height;

        public PixelSize(int widthAndHeight)
            : this(widthAndHeight, widthAndHeight)
        {
        }

        public PixelSize(int width, int height)
        {
            this._width = width;
            this._height = height;
        }

        /// <summary>
        /// Computes pt1 minus pt2, so the result goes negative when pt2 is larger: (10,4) and (3,1)
        /// give 7*3.
        /// </summary>
        public PixelSize(PixelPoint pt1, PixelPoint pt2)
        {
            this._width = pt1._x - pt2._x;
            this._height = pt1._y - pt2._y;
        }

        public int Width { get { return _width; } }
        public int Height { get { return _height; } }

        public override string ToString()
        {
            return $"{Width}*{Height}";
        }

        // IEquatable<PixelSize>
        public override bool Equals(object obj)
        {
            return (obj is PixelSize && Equals((PixelSize)obj));
        }

        public bool Equals(PixelSize other)
        {
            return (_width == other._width && _height == other._height);
        }

        public override int GetHashCode()
        {
            // Combines both fields with fixed multipliers; unchecked lets the products wrap
            // instead of throwing in a checked context.
            return unchecked((-607065473 * -1521134295 + _width.GetHashCode()) * -1521134295 + _height.GetHashCode());
        }

        public static bool operator ==(PixelSize size1, PixelSize size2)
        {
            return size1.Equals(size2);
        }

        public static bool operator !=(PixelSize size1, PixelSize size2)
        {
            // Defined through == so both operators stay consistent with Equals.
            return !(size1 == size2);
        }

        // Determines the product of a Size and a scaler
        public static PixelSize operator *(PixelSize size, int scale)
        {
            return new PixelSize(size._width * scale, size._height * scale);
        }

        public static implicit operator PixelRect(PixelSize sz)
        {
            // Width and height become right and bottom, so 7*3 gives (0,0,7,3).
            return new PixelRect(0, 0, sz._width, sz._height);
        }
    }
}
