/*
 * Hands out one HttpClient shared by the whole process, created when the class is first used.
 */
using System.Net.Http;

namespace Common
{
    /// <summary>
    /// 全局共用的HttpClient
    /// </summary>
    public class HttpClientHelper
    {
        private static readonly HttpClient _instance = new HttpClient();

        public static HttpClient GetInstance()
        {
            return _instance;
        }
    }
}
