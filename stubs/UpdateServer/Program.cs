// 替换品（replacement）：更新服务器。外部的更新服务器无法获得，这里用一个小型 HTTP 服务代替。
// 用法：UpdateServer <端口> <发布目录>
// 发布目录中的每个 <版本号>.zip 是一个更新包，版本号最大的即为当前发布的版本。
// GET 任意地址：返回 VersionInfo JSON（Version、PackageName、DownloadUrl）。
// POST DownloadUrl，正文 {"packageName": "..."}：返回该更新包；目录中没有则返回 404。
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace UpdateServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = Convert.ToInt32(args[0]);
            string folder = args[1];
            var listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Console.WriteLine("UpdateServer listening on http://127.0.0.1:{0}/, serving {1}", port, folder);
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Handle(context, folder);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    context.Response.StatusCode = 500;
                }
                context.Response.Close();
            }
        }

        static void Handle(HttpListenerContext context, string folder)
        {
            var request = context.Request;
            Console.WriteLine("{0} {1}", request.HttpMethod, request.Url.AbsolutePath);
            if (request.HttpMethod == "POST")
            {
                string body;
                using (var reader = new StreamReader(request.InputStream))
                {
                    body = reader.ReadToEnd();
                }
                string packageName = JObject.Parse(body).Value<string>("packageName");
                string file = Path.Combine(folder, Path.GetFileName(packageName));
                if (!File.Exists(file))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                context.Response.ContentType = "application/zip";
                byte[] bytes = File.ReadAllBytes(file);
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                return;
            }

            var latest = Directory.GetFiles(folder, "*.zip")
                .Select(Path.GetFileNameWithoutExtension)
                .OrderByDescending(name => new Version(name))
                .First();
            var versionInfo = new
            {
                Version = latest,
                PackageName = latest + ".zip",
                DownloadUrl = string.Format("http://{0}/download", request.Url.Authority)
            };
            byte[] json = System.Text.Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(versionInfo));
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(json, 0, json.Length);
        }
    }
}
