/*
 * Integer pixel rectangle given by its left, top, right and bottom edges. Its containment tests
 * treat the right and bottom edges as outside. Intersection, inflation and corner points all build
 * new values, and nothing normalises the edge order.
 */
using System.Collections.Generic;

namespace Zalvedor.Core.Geo.GeoPix
{
    public struct PixelRect
    {
        // Public members

        public int _left;
        public int _top;
        public int _right;
        public int _bottom;

        public PixelRect(PixelRect rect)
            : this(rect._left, rect._top, rect._right, rect._bottom)
        {
        }

        /// <summary>
        /// Each margin field moves its own edge outward: rect (10,10,20,20) with margins (1,2,3,4)
        /// gives (9,8,23,24). Negative margins shrink the rectangle.
        /// </summary>
        public static PixelRect CreateInflatedRect(PixelRect rect, PixelRect margins)
        {
            return new PixelRect
            (
                rect._left - margins._left,
                rect._top - margins._top,
                rect._right + margins._right,
                rect._bottom + margins._bottom
            );
        }

        public PixelRect(int left, int top, int right, int bottom)
        {
            this._left = left;
            this._top = top;
            this._right = right;
            this._bottom = bottom;
        }

        /// <summary>
        /// Width and Height are negative if the edges are inverted.
        /// </summary>
        public int Height { get { return (_bottom - _top); } }
        public int Width { get { return (_right - _left); } }

        internal bool IsEmpty
        {
            // Only zero width or zero height counts as empty; an inverted rectangle does not.
            get { return _left == _right || _top == _bottom; }
        }

        private static bool IsBetweenValues(int n, int min, int max)
        {
            // Half-open range: max itself is outside.
            return (n >= min && n < max);
        }

        /// <summary>
        /// Keeps whichever left and top edge lies inside the other rectangle and takes the smaller
        /// right and bottom. For (0,0,10,10) and (5,5,20,20), cr2's left 5 and top 5 fall inside
        /// cr1, giving (5,5,10,10). Rectangles that only touch (because edges are half-open) or
        /// that miss each other return (0,0,0,0), which IsEmpty reports as empty.
        /// </summary>
        public static PixelRect CreateFromIntersection(PixelRect cr1, PixelRect cr2)
        {
            if (IsBetweenValues(cr1._left, cr2._left, cr2._right))
            {
                if (IsBetweenValues(cr1._top, cr2._top, cr2._bottom))
                {
                    return new PixelRect(cr1._left, cr1._top, System.Math.Min(cr1._right, cr2._right), System.Math.Min(cr1._bottom, cr2._bottom));
                }
                else if (IsBetweenValues(cr2._top, cr1._top, cr1._bottom))
                {
                    return new PixelRect(cr1._left, cr2._top, System.Math.Min(cr1._right, cr2._right), System.Math.Min(cr1._bottom, cr2._bottom));
                }

                return new PixelRect(0, 0, 0, 0);
            }

            //Pt2.X within rc1.x && rc1.y
            if (IsBetweenValues(cr2._left, cr1._left, cr1._right))
            {
                if (IsBetweenValues(cr1._top, cr2._top, cr2._bottom))
                {
                    return new PixelRect(cr2._left, cr1._top, System.Math.Min(cr1._right, cr2._right), System.Math.Min(cr1._bottom, cr2._bottom));
                }
                else if (IsBetweenValues(cr2._top, cr1._top, cr1._bottom))
                {
                    return new PixelRect(cr2._left, cr2._top, System.Math.Min(cr1._right, cr2._right), System.Math.Min(cr1._bottom, cr2._bottom));
                }

                return new PixelRect(0, 0, 0, 0);
            }

            return new PixelRect(0, 0, 0, 0);
        }

        public bool PtInRect(PixelPoint pt)
        {
            // An empty rectangle contains no point, even one equal to its top-left corner.
            if (IsEmpty)
            {
                return false;
            }

            return IsBetweenValues(pt._x, _left, _right) && IsBetweenValues(pt._y, _top, _bottom);
        }

        public PixelPoint TopLeft { get { return new PixelPoint(_left, _top); } }
        public PixelPoint TopRight { get { return new PixelPoint(_right, _top); } }
        public PixelPoint BottomLeft { get { return new PixelPoint(_left, _bottom); } }
        public PixelPoint BottomRight { get { return new PixelPoint(_right, _bottom); } }

        public List<PixelPoint> Corners
        {
            get
            {
                // Builds a new list on each call, ordered top-left, top-right, bottom-right,
                // bottom-left.
                return new List<PixelPoint>()
                {
                    new PixelPoint(_left, _top),
                    new PixelPoint(_right, _top),
                    new PixelPoint(_right, _bottom),
                    new PixelPoint(_left, _bottom)
                };
            }
        }
    }
}
