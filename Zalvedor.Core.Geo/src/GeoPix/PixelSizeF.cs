/*
 * Float width and height, built directly or as the difference of two float points.
 */
using System.Globalization;

namespace Zalvedor.Core.Geo.GeoPix
{
    public struct PixelSizeF
    {
        public float _width;
        public float _height;

        public PixelSizeF(float width, float height)
        {
            this._width = width;
            this._height = height;
        }

        public PixelSizeF(PixelPointF pt1, PixelPointF pt2)
        {
            this._width = pt1._x - pt2._x;
            this._height = pt1._y - pt2._y;
        }

        public float Width { get { return _width; } }
        public float Height { get { return _height; } }

        public override string ToString()
        {
            // Invariant culture with two decimals keeps the dot separator in every culture: 1.5 by
            // 2 prints as 1.50*2.00.
            return $"{_width.ToString(@"F2", CultureInfo.InvariantCulture)}*{_height.ToString(@"F2", CultureInfo.InvariantCulture)}";
        }
    }
}
