/*
 * Returns the length of the vector (x, y); for example, (3, 4) gives 5.
 */
using System;

namespace System
{
    public static class ExtendedMath
    {
        public static double Distance(double x, double y)
        {
            return Math.Sqrt(x * x + y * y);
        }
    }
}
