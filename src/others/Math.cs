/*
 * Converts an angle between degrees and radians; 180 degrees gives π, and π gives 180.
 */
using System;

namespace others
{
    class Math
    {
        public static double DegreeToRadian(double angle)
        {

            return System.Math.PI * angle / 180;

        }
        public static double RadianToDegree(double angle)
        {

            return angle * (180 / System.Math.PI);

        }
    }
}
