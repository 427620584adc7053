/*
 * Float version of the pixel rectangle, with the same edge fields, inflation, half-open
 * containment and intersection rules, plus a widening copy from an integer rectangle.
 */
using System;

namespace Zalvedor.Core.Geo.GeoPix
{
    public struct PixelRectF
    {
        // Public members

        public float _left;
        public float _top;
        public float _right;
        public float _bottom;

        public PixelRectF(PixelRectF rect)
            : this(rect._left, rect._top, rect._right, rect._bottom)
        {
        }

        /// <summary>
        /// Each int edge converts to float; values beyond 2^24 may lose precision.
        /// </summary>
        public PixelRectF(PixelRect rect)
            : this(rect._left, rect._top, rect._right, rect._bottom)
        {
        }

        /// <summary>
        /// Each margin moves its own edge outward: (1,1,5,5) with margins (0.5,0.5,1,1) gives
        /// (0.5,0.5,6,6).
        /// </summary>
        public static PixelRectF CreateInflatedRect(PixelRectF rect, PixelRectF margins)
        {
            return new PixelRectF
            (
                rect._left - margins._left,
                rect._top - margins._top,
                rect._right + margins._right,
                rect._bottom + margins._bottom
            );
        }

        public PixelRectF(float left, float top, float right, float bottom)
        {
            this._left = left;
            this._top = top;
            this._right = right;
            this._bottom = bottom;
        }

        internal bool IsEmpty
        {
            // Uses exact float equality, so edges that differ by any tiny amount make a non-empty
            // rectangle with nearly zero area.
            get { return _left == _right || _top == _bottom; }
        }

        private static bool IsBetweenValues(float n, float min, float max)
        {
            return (n >= min && n < max);
        }

        /// <summary>
        /// Follows the same case order as the integer version: left and top come from whichever
        /// rectangle's edge lies within the other, and right and bottom come from the smaller
        /// value. For example, (0,0,4,4) and (2.5,1,6,3) give (2.5,1,4,3); no overlap gives all
        /// zeros.
        /// </summary>
        internal static PixelRectF CreateFromIntersection(PixelRectF cr1, PixelRectF cr2)
        {
            if (IsBetweenValues(cr1._left, cr2._left, cr2._right))
            {
                if (IsBetweenValues(cr1._top, cr2._top, cr2._bottom))
                {
                    return new PixelRectF(cr1._left, cr1._top, Math.Min(cr1._right, cr2._right), Math.Min(cr1._bottom, cr2._bottom));
                }
                else if (IsBetweenValues(cr2._top, cr1._top, cr1._bottom))
                {
                    return new PixelRectF(cr1._left, cr2._top, Math.Min(cr1._right, cr2._right), Math.Min(cr1._bottom, cr2._bottom));
                }

                return new PixelRectF(0f, 0f, 0f, 0f);
            }

            //Pt2.X within rc1.x && rc1.y
            if (IsBetweenValues(cr2._left, cr1._left, cr1._right))
            {
                if (IsBetweenValues(cr1._top, cr2._top, cr2._bottom))
                {
                    return new PixelRectF(cr2._left, cr1._top, Math.Min(cr1._right, cr2._right), Math.Min(cr1._bottom, cr2._bottom));
                }
                else if (IsBetweenValues(cr2._top, cr1._top, cr1._bottom))
                {
                    return new PixelRectF(cr2._left, cr2._top, Math.Min(cr1._right, cr2._right), Math.Min(cr1._bottom, cr2._bottom));
                }

                return new PixelRectF(0f, 0f, 0f, 0f);
            }

            return new PixelRectF(0f, 0f, 0f, 0f);
        }

        internal bool PtInRect(PixelPoint pt)
        {
            if (IsEmpty)
            {
                return false;
            }

            // Integer point coordinates are compared as floats against the half-open edges, so a
            // point on the right or bottom edge is outside.
            return IsBetweenValues(pt._x, _left, _right) && IsBetweenValues(pt._y, _top, _bottom);
        }

        /// <summary>
        /// Corner points copy the edges as they are, so the right and bottom corners lie outside
        /// PtInRect.
        /// </summary>
        public PixelPointF TopLeft { get { return new PixelPointF(_left, _top); } }
        public PixelPointF TopRight { get { return new PixelPointF(_right, _top); } }
        public PixelPointF BottomLeft { get { return new PixelPointF(_left, _bottom); } }
        public PixelPointF BottomRight { get { return new PixelPointF(_right, _bottom); } }
    }
}
