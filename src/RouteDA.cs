/*
 * Reads bus route data from an Oracle database and turns it into response models for route
 * lookups. Each public query method opens its own connection, runs a parameterised join of the
 * route table with the route-station table, and fills a list of route rows. If anything throws, a
 * model carrying only the exception's HResult and message is returned instead. Route geometry is
 * built in stages: GetRouteLineInfo loads the segments first, then UpdateRouteLine fetches each
 * segment's coordinate text on the same connection. GetPoints splits that text into coordinate
 * pairs, and each pair passes through GPSCorrect before it is kept.
 */
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;

namespace BusGisAPI.Models
{
    /// <summary>
    /// Every public method catches its own exceptions and reports failure through StatusCode rather
    /// than throwing, so callers must check StatusCode before reading Routes.
    /// </summary>
    public static class RouteDA
    {
        /// <summary>
        /// The connection string is read once for the whole type from the "OracleConnection" entry
        /// in the application configuration.
        /// </summary>
        private static String connStr = ConfigurationManager.ConnectionStrings["OracleConnection"].ConnectionString;

        /// <summary>
        /// 获取线路基本信息（线路ID、线路名称、线路分段ID、方向）
        /// </summary>
        /// <param name="routeName">线路名称，支持前缀模糊查询</param>
        /// <returns></returns>
        public static RouteBaseModel GetRouteBaseInfo(String routeName)
        {
            // On success StatusCode is 200 and Routes holds the rows. On any exception, including
            // connection, SQL or parse errors, the catch returns a fresh model whose Routes is
            // left unset.
            try
            {
                var model = new RouteBaseModel();
                model.StatusCode = 200;

                using (OracleConnection conn = new OracleConnection(connStr))
                {
                    model.Routes = new List<RouteBase>();
                    conn.Open();

                    // DISTINCT collapses the repeated route/segment/direction combinations the
                    // join produces, one per station. Adding 0 to ROUTE_ID makes Oracle sort it as
                    // a number, so "9" comes before "10". A non-numeric ID would make the query
                    // fail and return the error model.
                    var sql = @"SELECT DISTINCT t1.ROUTE_ID, t1.ROUTE_NAME, t2.SEGMENT_ID, t2.RUN_DIRECTION FROM RPT_BUSIQUERY_ROUTE t1
                            INNER JOIN RPT_BUSIQUERY_ROUTE_TJZD t2 on t1.ROUTE_ID = t2.ROUTE_ID
                          WHERE t1.ROUTE_NAME LIKE :ROUTE_NAME 
                          ORDER BY t1.ROUTE_ID + 0";

                    using (OracleCommand cmd = new OracleCommand(sql, conn))
                    {
                        cmd.Parameters.Add(new OracleParameter("ROUTE_NAME", OracleDbType.Varchar2, ParameterDirection.Input));
                        // Appending "%" turns the name into a prefix match: "5" matches "5", "51"
                        // and "5A". A null routeName becomes "%", which matches every route. A %
                        // or _ typed by the caller also acts as a wildcard.
                        cmd.Parameters["ROUTE_NAME"].Value = routeName + "%";

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Rows missing a route ID, name or segment ID are skipped. A
                                // missing direction is kept as an empty string.
                                if (reader.IsDBNull(0) || reader.IsDBNull(1) || reader.IsDBNull(2)) { continue; }

                                var route = new RouteBase();
                                route.RouteId = reader.GetString(0);
                                route.RouteName = reader.GetString(1);
                                route.SegmentId = reader.GetString(2);
                                route.Direction = reader.IsDBNull(3) ? "" : reader.GetString(3);
                                model.Routes.Add(route);
                            }
                        }
                    }
                }
                return model;
            }
            catch (Exception ex)
            {
                return new RouteBaseModel()
                {
                    StatusCode = ex.HResult,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// 获取线路完整信息（线路ID、线路名称、线路分段ID、方向，站点编号、站点名称、站点类型、坐标）
        /// </summary>
        /// <param name="routeId">线路ID</param>
        /// <returns></returns>
        public static RouteFullModel GetRouteFullInfo(String routeId)
        {
            try
            {
                var model = new RouteFullModel();
                model.StatusCode = 200;

                using (OracleConnection conn = new OracleConnection(connStr))
                {
                    model.Routes = new List<RouteFull>();
                    conn.Open();

                    // Rows are ordered by route, then direction, then the serial number taken as a
                    // number. Each direction's stations therefore come out in stop order, and the
                    // list holds one entry per station rather than per segment.
                    var sql = @"SELECT DISTINCT t1.ROUTE_ID, t1.ROUTE_NAME, t2.SEGMENT_ID, t2.RUN_DIRECTION,
                            t2.STATION_NO, t2.STATION_NAME, t2.STATION_TYPE, t2.LONGITUDE, t2.LATITUDE,
                            t2.SINGLE_SERIAL_ID FROM RPT_BUSIQUERY_ROUTE t1
                            INNER JOIN RPT_BUSIQUERY_ROUTE_TJZD t2 on t1.ROUTE_ID = t2.ROUTE_ID
                          WHERE t1.ROUTE_ID = :ROUTE_ID 
                          ORDER BY t1.ROUTE_ID + 0, t2.RUN_DIRECTION, t2.SINGLE_SERIAL_ID + 0";

                    using (OracleCommand cmd = new OracleCommand(sql, conn))
                    {
                        cmd.Parameters.Add(new OracleParameter("ROUTE_ID", OracleDbType.Varchar2, ParameterDirection.Input));
                        cmd.Parameters["ROUTE_ID"].Value = routeId;

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                if (reader.IsDBNull(0) || reader.IsDBNull(1) || reader.IsDBNull(2)) { continue; }

                                var route = new RouteFull();
                                route.RouteId = reader.GetString(0);
                                route.RouteName = reader.GetString(1);
                                route.SegmentId = reader.GetString(2);
                                route.Direction = reader.IsDBNull(3) ? "" : reader.GetString(3);
                                route.StationNo = reader.GetString(4);
                                route.StationName = reader.GetString(5);
                                route.StationType = reader.GetString(6);

                                //地址坐标偏移转换
                                var lngLat = GPSCorrect.Transform(double.Parse(reader.GetString(7)), double.Parse(reader.GetString(8)));
                                // Longitude and latitude are stored as text and parsed with
                                // double.Parse, so a malformed value throws and the whole call
                                // returns the error model. A station whose transformed coordinates
                                // fail GPSCorrect.IsValid is dropped silently rather than added.
                                if (GPSCorrect.IsValid(lngLat.Latitude, lngLat.Longitude))
                                {
                                    route.LngLat = lngLat.ToArray();
                                    model.Routes.Add(route);
                                }
                            }
                        }
                    }
                }
                return model;
            }
            catch (Exception ex)
            {
                return new RouteFullModel()
                {
                    StatusCode = ex.HResult,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// 获取线路走向信息（线路ID、线路名称、线路分段ID、方向，坐标集合）
        /// </summary>
        /// <param name="routeId">线路ID</param>
        /// <returns></returns>
        public static RouteLineModel GetRouteLineInfo(String routeId)
        {
            try
            {
                var model = new RouteLineModel();
                model.StatusCode = 200;

                using (OracleConnection conn = new OracleConnection(connStr))
                {
                    model.Routes = new List<RouteLine>();
                    conn.Open();

                    var sql = @"SELECT DISTINCT t1.ROUTE_ID, t1.ROUTE_NAME, t2.SEGMENT_ID, t2.RUN_DIRECTION
                            FROM RPT_BUSIQUERY_ROUTE t1
                            INNER JOIN RPT_BUSIQUERY_ROUTE_TJZD t2 on t1.ROUTE_ID = t2.ROUTE_ID
                          WHERE t1.ROUTE_ID = :ROUTE_ID 
                          ORDER BY t1.ROUTE_ID + 0, t2.RUN_DIRECTION";

                    using (OracleCommand cmd = new OracleCommand(sql, conn))
                    {
                        cmd.Parameters.Add(new OracleParameter("ROUTE_ID", OracleDbType.Varchar2, ParameterDirection.Input));
                        cmd.Parameters["ROUTE_ID"].Value = routeId;

                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                if (reader.IsDBNull(0) || reader.IsDBNull(1) || reader.IsDBNull(2)) { continue; }

                                var route = new RouteLine();
                                route.RouteId = reader.GetString(0);
                                route.RouteName = reader.GetString(1);
                                route.SegmentId = reader.GetString(2);
                                route.Direction = reader.IsDBNull(3) ? "" : reader.GetString(3);
                                model.Routes.Add(route);
                            }
                        }
                    }

                    // The segment lookups run only after the first reader has been disposed, and
                    // they reuse the same open connection. This means one extra query per segment
                    // row.
                    foreach (var route in model.Routes)
                    {
                        UpdateRouteLine(conn, route);//填充Points
                    }
                }
                return model;
            }
            catch (Exception ex)
            {
                return new RouteLineModel()
                {
                    StatusCode = ex.HResult,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// 根据SegmentId更新RouteLine的Points坐标集合
        /// </summary>
        private static void UpdateRouteLine(OracleConnection conn, RouteLine route)
        {
            // JWD holds the segment's coordinate string as a CLOB, which is read through
            // GetOracleClob.
            var sql = @"SELECT t1.JWD FROM HC_SEGMENT t1 WHERE t1.SEGMENTID = :SEGMENT_ID";

            using (OracleCommand cmd = new OracleCommand(sql, conn))
            {
                cmd.Parameters.Add(new OracleParameter("SEGMENT_ID", OracleDbType.Varchar2, ParameterDirection.Input));
                cmd.Parameters["SEGMENT_ID"].Value = route.SegmentId;

                using (var reader = cmd.ExecuteReader())
                {
                    // If several rows match, the last one read sets Points. If none match, Points
                    // keeps its default of null.
                    while (reader.Read())
                    {
                        OracleClob clob = reader.GetOracleClob(0);
                        route.Points = GetPoints(clob.Value);
                    }
                }
            }
        }

        /// <summary>
        /// 解析点集字符串
        /// </summary>
        private static List<double[]> GetPoints(string jwd)
        {
            var points = new List<double[]>();

            // The text is expected to be a flat comma-separated list alternating X and Y, for
            // example "120.1,30.2,120.3,30.4".
            var arr = jwd.Split(',');
            for (int i = 0; i < arr.Length; i++)
            {
                double dblX = 0;
                double dblY = 0;

                // Each pass reads two entries. It starts on an even index for X, then the extra
                // increment moves to the odd index for Y, and the loop's own increment brings i
                // back to the next even index. With the example above, the passes read (120.1,
                // 30.2) and then (120.3, 30.4), giving two raw points.
                if (i % 2 == 0) { dblX = double.Parse(arr[i]); }
                i++;
                if (i % 2 == 1) { dblY = double.Parse(arr[i]); }

                //地址坐标偏移转换
                var lngLat = GPSCorrect.Transform(dblX, dblY);
                // Pairs that fail validation after the transform are skipped, so the returned list
                // can be shorter than half the number of entries.
                if (GPSCorrect.IsValid(lngLat.Latitude, lngLat.Longitude))
                {
                    points.Add(lngLat.ToArray());
                }
            }
            return points;
        }
    }

    #region Models
    /// <summary>
    /// These wrappers add the row list to the status fields inherited from BaseModel. Routes stays
    /// null whenever the query method took its error path.
    /// </summary>
    public class RouteBaseModel : BaseModel
    {
        public IList<RouteBase> Routes { get; set; }
    }

    public class RouteFullModel : BaseModel
    {
        public IList<RouteFull> Routes { get; set; }
    }

    public class RouteLineModel : BaseModel
    {
        public IList<RouteLine> Routes { get; set; }
    }

    public class RouteBase
    {
        public string RouteId { get; set; }
        public string RouteName { get; set; }
        public string SegmentId { get; set; }
        public string Direction { get; set; }
    }

    /// <summary>
    /// GetRouteFullInfo fills one instance per station. LngLat holds the output of GPSCorrect for
    /// that station and is set only when it passes validation.
    /// </summary>
    public class RouteFull : RouteBase
    {
        public string StationNo { get; set; }
        public string StationName { get; set; }
        public string StationType { get; set; }

        /// <summary>
        /// 经纬度数组
        /// </summary>
        public double[] LngLat { get; set; }
    }

    /// <summary>
    /// GetRouteLineInfo fills one instance per distinct segment and direction. Points is filled
    /// afterwards from that segment's coordinate string.
    /// </summary>
    public class RouteLine : RouteBase
    {
        /// <summary>
        /// 轨迹点集
        /// </summary>
        public List<double[]> Points { get; set; }
    } 
    #endregion
}
