// Stand-in for the vendor's backend (release download location and metrics API): serves the files
// of a folder over HTTP on 127.0.0.1 and prints the path and body of each POST it receives.
// Usage: mono VendorApi.exe <port> <folder>
using System;
using System.IO;
using System.Net;

namespace VendorApi
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            var folder = Path.GetFullPath(args[1]);
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{args[0]}/");
            listener.Start();
            Console.WriteLine($"Serving {folder} on http://127.0.0.1:{args[0]}/");
            while (true)
            {
                var context = listener.GetContext();
                var request = context.Request;
                if (request.HttpMethod == "POST")
                {
                    using (var reader = new StreamReader(request.InputStream))
                        Console.WriteLine($"POST {request.Url.AbsolutePath} {reader.ReadToEnd()}");
                }
                else
                {
                    var path = Path.Combine(folder, Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/'));
                    if (File.Exists(path))
                    {
                        using (var file = File.OpenRead(path))
                        {
                            context.Response.ContentLength64 = file.Length;
                            file.CopyTo(context.Response.OutputStream);
                        }
                    }
                    else
                    {
                        context.Response.StatusCode = 404;
                    }
                }

                context.Response.Close();
            }
        }
    }
}
