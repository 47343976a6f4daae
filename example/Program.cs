/*
 * Looks up routes whose names start with the first command-line argument and prints the result as
 * indented JSON, with non-ASCII text left unescaped. It then prints the station list and the line
 * geometry for each distinct route id found.
 */
using BusGisAPI.Models;
using System;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

// 示例：按线路名称前缀查询线路，再输出每条线路的站点与走向（JSON）
var options = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

var baseInfo = RouteDA.GetRouteBaseInfo(args[0]);
Console.WriteLine(JsonSerializer.Serialize(baseInfo, options));

// A route id appears once per segment in Routes, so Distinct keeps a route from being queried
// twice. A null Routes list gives no loop at all.
foreach (var routeId in (baseInfo.Routes ?? []).Select(r => r.RouteId).Distinct())
{
    Console.WriteLine(JsonSerializer.Serialize(RouteDA.GetRouteFullInfo(routeId), options));
    Console.WriteLine(JsonSerializer.Serialize(RouteDA.GetRouteLineInfo(routeId), options));
}
