using System;
using System.Runtime.CompilerServices;

namespace Zalvedor.Core.Geo
{
    /// <summary>
    ///   Static class for various Math helper functions.
    /// </summary>
    public static class MathX
    {
        public const double HALFPI = Math.PI / 2.0;
        public const double QUARTERPI = Math.PI / 4.0;

        /// <summary>
        /// Lifted nullable arithmetic, so null in gives null out.
        /// </summary>
        public static double? Sqr(double? val)
        {
            return val * val;
        }

        /// <summary>
        /// Square of a double
        /// </summary>
        /// <param name="val">Input val</param>
        /// <returns>Square</returns>
        public static double Sqr(this double val)
        {
            return val * val;
        }

        /// <summary>
        /// Convert an angle from radians to degrees.
        /// </summary>
        /// <param name="rad">Angle in radians</param>
        /// <returns>Angle in degrees</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Deg(double rad)
        {
            return rad * (180.0 / Math.PI);
        }

        /// <summary>
        /// Null maps to NaN here rather than to null, and the same holds for every nullable
        /// overload below.
        /// </summary>
        public static double Deg(double? rad)
        {
            return Deg(rad ?? double.NaN);
        }

        /// <summary>
        /// Convert an angle from degrees to radians.
        /// </summary>
        /// <param name="deg">Angle in degrees</param>
        /// <returns>Angle in radians</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Rad(double deg)
        {
            return deg * (Math.PI / 180.0);
        }

        public static double Rad(double? deg)
        {
            return Rad(deg ?? double.NaN);
        }

        /// <summary>
        ///   Map value into range -PI ... PI.
        /// </summary>
        /// <param name="val">Value to reduce</param>
        /// <returns>Reduced value</returns>
        public static double Modulo2Pi(double val)
        {
            // The result lies in [-π, π). For example, 3π/2 gives floor(0.75 + 0.5) = 1, so 3π/2 −
            // 2π = −π/2. Exactly π maps to −π.
            return val - (Math.Floor(val * (1.0 / (2.0 * Math.PI)) + 0.5)) * 2 * Math.PI;
        }

        public static double Modulo2Pi(double? val)
        {
            return Modulo2Pi(val ?? double.NaN);
        }

        /// <summary>
        ///   Map a double into range 0 through 1  including 0.
        /// </summary>
        /// <param name="val">double value</param>
        /// <returns>normalised value.</returns>
        public static double NormaliseZeroTo1(double val)
        {
            // % keeps the sign of the dividend, so negative input lands in (-1, 0] and needs +1.
            // For example, -0.25 becomes 0.75.
            val %= 1.0;

            if (val < 0.0)
            {
                val += 1.0;

                // A tiny negative value such as -1e-17 rounds to exactly 1.0 once 1 is added, so
                // this pulls it back to keep the result below 1.
                if (val >= 1.0)
                {
                    val -= 1.0;
                }
            }

            return val;
        }

        public static double NormaliseZeroTo1(double? val)
        {
            return NormaliseZeroTo1(val ?? double.NaN);
        }

        /// <summary>
        ///   Map a decimal angle into range 0 through 360  including 0.
        /// </summary>
        /// <param name="val">angle value</param>
        /// <returns>normalised value.</returns>
        public static double NormaliseZeroTo360(double val)
        {
            // For example, -90 becomes 270, and 720 becomes 0.
            val %= 360.0;

            if (val < 0.0)
            {
                val += 360.0;

                if (val >= 360.0)
                {
                    val -= 360.0;
                }
            }

            return val;
        }

        public static double NormaliseZeroTo360(double? val)
        {
            return NormaliseZeroTo360(val ?? double.NaN);
        }

        /// <summary>
        ///   Map a val into range 0 through n  including 0.
        /// </summary>
        /// <param name="val">value to normalise</param>
        /// <param name="n">non zero range value</param>
        /// <returns>normalised value.</returns>
        public static double NormaliseZeroToN(double val, double n)
        {
            // n must be non-zero, since val % 0 is NaN.
            val %= n;

            if (val < 0.0)
            {
                val += n;

                if (val >= n)
                {
                    val -= n;
                }
            }

            return val;
        }

        public static double NormaliseZeroToN(double? val, double n)
        {
            return NormaliseZeroToN(val ?? double.NaN, n);
        }

        /// <summary>
        ///   Force the specified value to be in the given range (inclusive of min and max)
        /// </summary>
        /// <param name="val">Input value</param>
        /// <param name="min">Minimum legal value</param>
        /// <param name="max">Maximum legal value</param>
        public static T Limit<T>(this T val, T min, T max)
            where T : IComparable<T>
        {
            // If min exceeds max, this checks min first, while the typed overloads below check max
            // first, so they can return different bounds.
            if (val.CompareTo(min) < 0)
            {
                return min;
            }

            if (val.CompareTo(max) > 0)
            {
                return max;
            }

            return val;
        }


        /// <summary>
        ///   Force the specified value to be in the given range (inclusive of min and max)
        /// </summary>
        /// <param name="val">Input value</param>
        /// <param name="min">Minimum legal value</param>
        /// <param name="max">Maximum legal value</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double Limit(this double val, double min, double max)
        {
            // NaN fails both comparisons and passes through unchanged.
            return val > max ? max : val < min ? min : val;
        }
        /// <summary>
        ///   Force the specified value to be in the given range (inclusive of min and max)
        /// </summary>
        /// <param name="val">Input value</param>
        /// <param name="min">Minimum legal value</param>
        /// <param name="max">Maximum legal value</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Limit(this int val, int min, int max)
        {
            return val > max ? max : val < min ? min : val;
        }
        /// <summary>
        ///   Force the specified value to be in the given range (inclusive of min and max)
        /// </summary>
        /// <param name="val">Input value</param>
        /// <param name="min">Minimum legal value</param>
        /// <param name="max">Maximum legal value</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float Limit(this float val, float min, float max)
        {
            return val > max ? max : val < min ? min : val;
        }
        /// <summary>
        ///   Force the specified value to be in the given range (inclusive of min and max)
        /// </summary>
        /// <param name="val">Input value</param>
        /// <param name="min">Minimum legal value</param>
        /// <param name="max">Maximum legal value</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long Limit(this long val, long min, long max)
        {
            return val > max ? max : val < min ? min : val;
        }

        /// <summary>
        /// Return the mimimum of a number of inputs.
        /// </summary>
        /// <param name="inputs">Inputs</param>
        /// <returns>Minimum</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double MinMany(params double[] inputs)
        {
            // Empty input returns NaN. Math.Min propagates NaN, so any NaN input also gives NaN.
            double minVal = double.NaN;

            for (int i = 0; i < inputs.Length; i++)
            {
                if (i == 0)
                {
                    minVal = inputs[i];
                }
                else
                {
                    minVal = Math.Min(minVal, inputs[i]);
                }
            }

            return minVal;
        }

        /// <summary>
        /// Return the mimimum of a number of inputs.
        /// </summary>
        /// <param name="inputs">Inputs</param>
        /// <returns>Minimum</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float MinMany(params float[] inputs)
        {
            float minVal = float.NaN;

            for (int i = 0; i < inputs.Length; i++)
            {
                if (i == 0)
                {
                    minVal = inputs[i];
                }
                else
                {
                    minVal = Math.Min(minVal, inputs[i]);
                }
            }

            return minVal;
        }
        /// <summary>
        /// Return the maximum of a number of inputs.
        /// </summary>
        /// <param name="inputs">Inputs</param>
        /// <returns>Maximum</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double MaxMany(params double[] inputs)
        {
            // Empty input returns NaN. Math.Max propagates NaN, so any NaN input also gives NaN.
            double maxVal = double.NaN;

            for (int i = 0; i < inputs.Length; i++)
            {
                if (i == 0)
                {
                    maxVal = inputs[i];
                }
                else
                {
                    maxVal = Math.Max(maxVal, inputs[i]);
                }
            }

            return maxVal;
        }

        /// <summary>
        /// Return the maximum of a number of inputs.
        /// </summary>
        /// <param name="inputs">Inputs</param>
        /// <returns>Maximum</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float MaxMany(params float[] inputs)
        {
            float maxVal = float.NaN;

            for (int i = 0; i < inputs.Length; i++)
            {
                if (i == 0)
                {
                    maxVal = inputs[i];
                }
                else
                {
                    maxVal = Math.Max(maxVal, inputs[i]);
                }
            }

            return maxVal;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int RoundToNearest(double d)
        {
            // Halves round away from zero, so 2.5 gives 3 and -2.5 gives -3. Math.Round's default
            // would give 2 and -2.
            return d >= 0 ? (int)(d + 0.5) : -(int)(-d + 0.5);
        }
         
        /// <summary>
        /// Convert a double to an angle.
        /// </summary>
        /// <param name="val">Value</param>
        /// <param name="units">Input value's units</param>
        /// <returns>Angle</returns>
        public static Angle ToAngle(this double val, AngleUnits units = AngleUnits.Degs)
        {
            // The value is taken as degrees unless units says otherwise.
            return new Angle(val, units);
        }

    }
}
