// Stand-in for the extension store server, which can't be had here: serves the files of one
// folder on 127.0.0.1, at the addresses where Store downloads a file and asks for its hash.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace StoreServer
{
    public static class StoreServer
    {
        /// <summary>
        /// StoreServer.exe FOLDER PORT
        /// </summary>
        public static void Main(string[] args)
        {
            Start(args[0], int.Parse(args[1]));
            Console.WriteLine("serving " + Path.GetFullPath(args[0]) + " on http://127.0.0.1:" + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static HttpListener Start(string folder, int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var thread = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Answer(listener.GetContext(), folder);
                    }
                    catch (ObjectDisposedException)
                    {
                        // Mono's HttpListener still reports IsListening once it is disposed.
                        return;
                    }
                    catch (Exception e)
                    {
                        if (listener.IsListening)
                        {
                            Console.WriteLine(e.Message);
                        }
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
            return listener;
        }

        private static void Answer(HttpListenerContext context, string folder)
        {
            string fileName = context.Request.QueryString["fileName"];
            string filePath = fileName == null ? null : Path.Combine(folder, Path.GetFileName(fileName));
            byte[] body = null;
            if (filePath != null && File.Exists(filePath))
            {
                byte[] content = File.ReadAllBytes(filePath);
                switch (context.Request.Url.AbsolutePath)
                {
                    case "/file/v1/open/dl/center/download":
                        body = content;
                        break;
                    case "/api/v1/open/dl/center/hash":
                        string hash = BitConverter.ToString(SHA256.Create().ComputeHash(content)).Replace("-", "").ToLowerInvariant();
                        body = Encoding.UTF8.GetBytes("{\"sha256Code\":\"" + hash + "\"}");
                        break;
                }
            }
            if (body == null)
            {
                context.Response.StatusCode = 404;
            }
            else
            {
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            context.Response.Close();
        }
    }
}
