/*
 * Adds an HttpClient extension that posts a JSON body as UTF-8 application/json and streams the
 * response body into a file.
 */
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Common
{
    public static class HttpClientExtension
    {
        /// <summary>
        /// POST提交JSON，将返回内容保存到文件；返回失败状态码时抛出异常
        /// </summary>
        public static async Task PostDownloadFileAsync(this HttpClient client, string url, string json, string saveFile)
        {
            using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
            using (var response = await client.PostAsync(url, content))
            {
                response.EnsureSuccessStatusCode();
                // The file is opened only after the status check passes, so a failed request
                // leaves an existing file untouched; FileMode.Create overwrites any file already
                // there.
                using (var fs = new FileStream(saveFile, FileMode.Create, FileAccess.Write))
                {
                    await response.Content.CopyToAsync(fs);
                }
            }
        }
    }
}
