/*
 * Converts WGS-84 longitude and latitude to GCJ-02. Points outside a fixed latitude/longitude
 * rectangle come back unchanged. Inside it, two polynomial-plus-sine functions of the offset from
 * (105, 35) give length offsets. These are turned into degrees using the ellipsoid's radii of
 * curvature at the point's latitude and added to the input. GPSPoint holds the immutable result,
 * and ToArray gives it as [longitude, latitude].
 */
using System;

namespace BusGisAPI.Models
{
    /// <summary>
    /// 坐标偏移转换：WGS-84 转 GCJ-02（克拉索夫斯基椭球）
    /// </summary>
    public static class GPSCorrect
    {
        private const double a = 6378245.0;
        private const double ee = 0.00669342162296594323;

        /// <summary>
        /// WGS-84 坐标转 GCJ-02 坐标，中国境外的点原样返回
        /// </summary>
        public static GPSPoint Transform(double lng, double lat)
        {
            // IsValid takes latitude first, so the arguments are swapped here on purpose. For
            // example, (2.35, 48.85) falls outside and is returned as is.
            if (!IsValid(lat, lng))
            {
                return new GPSPoint(lng, lat);
            }

            // Both helpers take the same origin-shifted pair, x for longitude and y for latitude,
            // and return offsets in the length unit of a.
            double dLat = TransformLat(lng - 105.0, lat - 35.0);
            double dLng = TransformLng(lng - 105.0, lat - 35.0);
            double radLat = lat / 180.0 * Math.PI;
            double magic = Math.Sin(radLat);
            // magic is 1 − ee·sin²φ, the shared term of both radii of curvature.
            magic = 1 - ee * magic * magic;
            double sqrtMagic = Math.Sqrt(magic);
            // Divides by the meridian radius a(1−ee)/magic^1.5 times π/180, which turns the length
            // offset into degrees of latitude.
            dLat = (dLat * 180.0) / ((a * (1 - ee)) / (magic * sqrtMagic) * Math.PI);
            // Uses the prime-vertical radius a/√magic, scaled by cos φ because a degree of
            // longitude shortens away from the equator.
            dLng = (dLng * 180.0) / (a / sqrtMagic * Math.Cos(radLat) * Math.PI);
            // Worked case from the tests: (121.4737, 31.2304) becomes (121.478223, 31.228458),
            // about +0.0045° in longitude and −0.0019° in latitude.
            return new GPSPoint(lng + dLng, lat + dLat);
        }

        /// <summary>
        /// 坐标是否在中国范围内
        /// </summary>
        public static bool IsValid(double lat, double lng)
        {
            // An inclusive rectangle, so a point such as (0, 0) counts as outside.
            return lng >= 72.004 && lng <= 137.8347 && lat >= 0.8293 && lat <= 55.8271;
        }

        private static double TransformLat(double x, double y)
        {
            // Math.Abs keeps the square root defined for points west of 105°, where x is negative.
            double ret = -100.0 + 2.0 * x + 3.0 * y + 0.2 * y * y + 0.1 * x * y + 0.2 * Math.Sqrt(Math.Abs(x));
            ret += (20.0 * Math.Sin(6.0 * x * Math.PI) + 20.0 * Math.Sin(2.0 * x * Math.PI)) * 2.0 / 3.0;
            ret += (20.0 * Math.Sin(y * Math.PI) + 40.0 * Math.Sin(y / 3.0 * Math.PI)) * 2.0 / 3.0;
            ret += (160.0 * Math.Sin(y / 12.0 * Math.PI) + 320.0 * Math.Sin(y / 30.0 * Math.PI)) * 2.0 / 3.0;
            return ret;
        }

        private static double TransformLng(double x, double y)
        {
            double ret = 300.0 + x + 2.0 * y + 0.1 * x * x + 0.1 * x * y + 0.1 * Math.Sqrt(Math.Abs(x));
            ret += (20.0 * Math.Sin(6.0 * x * Math.PI) + 20.0 * Math.Sin(2.0 * x * Math.PI)) * 2.0 / 3.0;
            ret += (20.0 * Math.Sin(x * Math.PI) + 40.0 * Math.Sin(x / 3.0 * Math.PI)) * 2.0 / 3.0;
            ret += (150.0 * Math.Sin(x / 12.0 * Math.PI) + 300.0 * Math.Sin(x / 30.0 * Math.PI)) * 2.0 / 3.0;
            return ret;
        }
    }

    /// <summary>
    /// 经纬度坐标点
    /// </summary>
    public class GPSPoint
    {
        /// <summary>
        /// Longitude comes first here, matching Transform and ToArray.
        /// </summary>
        public GPSPoint(double longitude, double latitude)
        {
            Longitude = longitude;
            Latitude = latitude;
        }

        public double Longitude { get; }
        public double Latitude { get; }

        /// <summary>
        /// 经纬度数组 [经度, 纬度]
        /// </summary>
        public double[] ToArray()
        {
            // Builds a new array on every call, so changing it leaves the point untouched.
            return new[] { Longitude, Latitude };
        }
    }
}
