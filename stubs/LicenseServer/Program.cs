// Stand-in licence server, not part of TalviMex. It listens on 127.0.0.1 at the port given on the
// command line and refuses every request with 403 Forbidden and a short reason, until the process
// is stopped. It grants no licence and holds no key.
using System;
using System.Net;
using System.Text;

namespace LicenseServer
{
    public static class Program
    {
        private const string Reason = "This stand-in server grants no licences.";

        public static int Main(string[] args)
        {
            int port;
            if (args.Length != 1 || !int.TryParse(args[0], out port) || port < 1 || port > 65535)
            {
                Console.Error.WriteLine("Usage: LicenseServer.exe PORT");
                return 2;
            }

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            // The first line tells a starting program that requests are now accepted.
            Console.WriteLine("Listening on http://127.0.0.1:{0}/", port);

            byte[] body = Encoding.UTF8.GetBytes(Reason);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Console.WriteLine("{0} {1}: refused", context.Request.HttpMethod, context.Request.Url.PathAndQuery);
                context.Response.StatusCode = (int)HttpStatusCode.Forbidden;
                context.Response.StatusDescription = "Forbidden";
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
