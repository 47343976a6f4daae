/*
 * Checks RouteDA's three queries and GPSCorrect against a SQLite database. The static constructor
 * builds this database once from schema.sql plus fixed rows. The route names K10, K2 and M3 test
 * prefix matching. The station rows add a (0, 0) coordinate, a NULL segment and a non-numeric
 * longitude. The one segment geometry holds three coordinate pairs with a 0,0 pair in the middle.
 * Expected coordinates are Transform outputs checked to six decimals.
 */
using BusGisAPI.Models;
using Microsoft.Data.Sqlite;
using System.Configuration;
using System.IO;
using System.Linq;
using Xunit;

namespace BusGisAPI.Tests
{
    public class RouteDATests
    {
        /// <summary>
        /// 用 src/schema.sql 新建 SQLite 库并写入测试数据
        /// </summary>
        static RouteDATests()
        {
            var connStr = ConfigurationManager.ConnectionStrings["OracleConnection"].ConnectionString;
            // Deletes the database file named by the configured connection string so every run
            // starts empty. File.Delete does nothing when the file is missing.
            File.Delete(new SqliteConnectionStringBuilder(connStr).DataSource);
            using (var conn = new SqliteConnection(connStr))
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    // Schema and inserts run as one multi-statement command, so schema.sql must be
                    // in the test output folder.
                    cmd.CommandText = File.ReadAllText("schema.sql") + @"
                        INSERT INTO RPT_BUSIQUERY_ROUTE VALUES ('10', 'K10'), ('2', 'K2'), ('3', 'M3');
                        INSERT INTO RPT_BUSIQUERY_ROUTE_TJZD VALUES
                            ('10', '101', '0', '1', 'A', '1', '116.397128', '39.916527', '1'),
                            ('10', '102', '1', '1', 'B', '1', '0', '0', '2'),
                            ('2', '201', '0', '1', 'C', '1', '121.4737', '31.2304', '1'),
                            ('2', NULL, '0', '2', 'D', '1', '121.4737', '31.2304', '2'),
                            ('3', '301', '0', '1', 'E', '1', 'abc', '31', '1');
                        INSERT INTO HC_SEGMENT VALUES ('101', '116.397128,39.916527,0,0,121.4737,31.2304');";
                    cmd.ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void BaseInfo_MatchesPrefix_InNumericOrder_OneEntryPerSegment()
        {
            // "K" matches K10 and K2 but not M3. The order "2", "10", "10" shows numeric rather
            // than text ordering, and the NULL-segment row of route 2 yields no entry.
            var model = RouteDA.GetRouteBaseInfo("K");

            Assert.Equal(200, model.StatusCode);
            Assert.Equal(new[] { "2", "10", "10" }, model.Routes.Select(r => r.RouteId));
            // Sorted first because the order of segments within a route is not asserted.
            Assert.Equal(new[] { "101", "102", "201" }, model.Routes.Select(r => r.SegmentId).OrderBy(s => s));
            Assert.Equal("K2", model.Routes[0].RouteName);
            Assert.Equal("1", model.Routes.Single(r => r.SegmentId == "102").Direction);
        }

        [Fact]
        public void FullInfo_ShiftsStations_AndLeavesOutZeroPoint()
        {
            // Station B at (0, 0) is left out, so only A remains, shifted from (116.397128,
            // 39.916527).
            var model = RouteDA.GetRouteFullInfo("10");

            Assert.Equal(200, model.StatusCode);
            var station = Assert.Single(model.Routes);
            Assert.Equal(("101", "1", "A"), (station.SegmentId, station.StationNo, station.StationName));
            Assert.Equal(116.403372, station.LngLat[0], 6);
            Assert.Equal(39.917931, station.LngLat[1], 6);
        }

        [Fact]
        public void FullInfo_BadCoordinate_ReturnsError()
        {
            // The longitude 'abc' of route 3 cannot be parsed, and this must give a non-200 status
            // with a message instead of a thrown exception.
            var model = RouteDA.GetRouteFullInfo("3");

            Assert.NotEqual(200, model.StatusCode);
            Assert.False(string.IsNullOrEmpty(model.Message));
        }

        [Fact]
        public void LineInfo_ParsesAndShiftsPoints_AndDropsZeroPair()
        {
            // Segment 102 has no HC_SEGMENT row but is still listed. For 101, the middle 0,0 pair
            // of the three pairs is dropped, leaving two points.
            var model = RouteDA.GetRouteLineInfo("10");

            Assert.Equal(200, model.StatusCode);
            Assert.Equal(new[] { "101", "102" }, model.Routes.Select(r => r.SegmentId));
            var points = model.Routes[0].Points;
            Assert.Equal(2, points.Count);
            Assert.Equal(116.403372, points[0][0], 6);
            Assert.Equal(31.228458, points[1][1], 6);
        }

        [Fact]
        public void GPSCorrect_ShiftsInsideChina_LeavesOutsideUnchangedAndInvalid()
        {
            var point = GPSCorrect.Transform(121.4737, 31.2304);
            Assert.Equal(121.478223, point.Longitude, 6);
            Assert.Equal(31.228458, point.Latitude, 6);

            var outside = GPSCorrect.Transform(2.35, 48.85);
            Assert.Equal(new[] { 2.35, 48.85 }, outside.ToArray());
            // Confirms the unchanged point really lies outside the rectangle; note that IsValid
            // takes latitude first.
            Assert.False(GPSCorrect.IsValid(outside.Latitude, outside.Longitude));
        }
    }
}
