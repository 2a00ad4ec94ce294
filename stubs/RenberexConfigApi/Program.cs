// Stand-in for the trading platform's config API server, which cannot be reached here.
// Serves GET <base>/api/pre_login as {code, msg, traceid, data}, with data read from the JSON config file
// named on the command line (the shape RenberexAPIHandler.RenberexAPIDataScheme.ApiData reads);
// any other path answers 404. Binds to 127.0.0.1.
// Usage: dotnet run --project stubs/RenberexConfigApi -- <port> <config.json>
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace Jupiter.BaseLib.Stubs
{
    public static class RenberexConfigApi
    {
        public static void Main(string[] args)
        {
            string configFilePath = Path.GetFullPath(args[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("config API stand-in: http://127.0.0.1:" + args[0] + "/api/pre_login serves " + configFilePath);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerResponse response = context.Response;
                if (context.Request.HttpMethod == "GET" && context.Request.Url.AbsolutePath == "/api/pre_login")
                {
                    var reply = new JsonObject
                    {
                        ["code"] = "0",
                        ["msg"] = "success",
                        ["traceid"] = Guid.NewGuid().ToString("N"),
                        ["data"] = JsonNode.Parse(File.ReadAllText(configFilePath))
                    };
                    byte[] body = Encoding.UTF8.GetBytes(reply.ToJsonString());
                    response.ContentType = "application/json; charset=utf-8";
                    response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    response.StatusCode = 404;
                }
                response.Close();
            }
        }
    }
}
