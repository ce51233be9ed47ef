// Stand-in for the licensing server that Lorvonex's LicenseHelper calls (signup, login, sendotp,
// loginwithotp, checkticket, checksubscription). It listens on 127.0.0.1 only and refuses every
// request with HTTP 400 and {"Message": "..."}, the error form LicenseHelper reads, so no licence passes.
// Usage: LicenseServer [port]   (default 5080); runs until killed.
using System;
using System.Net;
using System.Text;
using System.Text.Json;

namespace LicenseServer
{
    public static class Program
    {
        public const string Refusal = "This is the stand-in licence server: it refuses every request, so no licence can be obtained or checked here.";

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            HttpListener listener = Start(port);
            Console.WriteLine("Stand-in licence server listening on http://127.0.0.1:" + port + "/ (refuses every request)");
            Serve(listener);
        }

        public static HttpListener Start(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            return listener;
        }

        /// <summary>Answers every request with the refusal until the listener is stopped.</summary>
        public static void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { return; }
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " -> 400");
                byte[] body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { Message = Refusal }));
                HttpListenerResponse response = context.Response;
                response.StatusCode = (int)HttpStatusCode.BadRequest;
                response.ContentType = "application/json; charset=utf-8";
                response.ContentLength64 = body.Length;
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
        }
    }
}
