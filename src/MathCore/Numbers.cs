/*
 * Clamps value to [min, max]; if min exceeds max, max wins.
 */
using System;

namespace MathCore
{
    public static class Numbers
    {
        public static int Clamp(int value, int min, int max)
        {
            return Math.Min(Math.Max(value, min), max);
        }
    }
}
