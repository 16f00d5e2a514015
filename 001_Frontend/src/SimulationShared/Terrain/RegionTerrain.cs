/*
 * Computes the great-circle distance between two points given in degrees with the haversine
 * formula on a sphere of radius 6373.
 */
using SyraLin.Math;
using System;

namespace SimulationShared.Terrain
{
    public class RegionTerrain
    {
        public static double GetDistance(float longitude1, float latitude1, float longitude2, float latitude2)
        {
            // Radians are held as float, so precision is lost before the double arithmetic.
            float lon1 = MathTools.DegreesToRadians(longitude1);
            float lat1 = MathTools.DegreesToRadians(latitude1);
            float lon2 = MathTools.DegreesToRadians(longitude2);
            float lat2 = MathTools.DegreesToRadians(latitude2);

            double lonDist = lon2 - lon1;
            double latDist = lat2 - lat1;

            double a = Math.Pow(Math.Sin(latDist / 2d), 2d) + Math.Cos((double)lat1) * Math.Cos((double)lat2) * Math.Pow(Math.Sin(lonDist / 2d), 2d);
            double angle = 2d * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1d - a));

            // Example: one degree of latitude apart on a meridian gives an angle near 0.01745 and
            // a distance near 111.2.
            double distance = 6373d * angle;
            return distance;
        }
    }
}
