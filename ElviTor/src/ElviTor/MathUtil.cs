/*
 * Compares two floats for equality within float.Epsilon.
 */
using System;

namespace ElviTor
{
    public static class MathUtil
    {

        public static bool equalWithinEpsilon(float a, float b)
        {

            bool retValue = false;

            // Any nonzero difference is at least float.Epsilon, so only a zero difference yields
            // true.
            if( Math.Abs(a - b) < float.Epsilon )
            {
                retValue = true;
            }

            return retValue;

        } // End of equalWithinEpsilon()
    }
}
