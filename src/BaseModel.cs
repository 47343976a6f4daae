/*
 * Result base carrying a status code and a message; the tests treat 200 as success.
 */
namespace BusGisAPI.Models
{
    /// <summary>
    /// 返回结果基类（状态码、消息）
    /// </summary>
    public class BaseModel
    {
        public int StatusCode { get; set; }
        public string Message { get; set; }
    }
}
