// Stand-in for the CheckBox web API (not reachable here): serves GET /api/v1/tax on 127.0.0.1 with the taxes of a
// JSON file. A request without the licence key the server was started with gets 401.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace CheckBoxApi
{
    public sealed class TaxServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _taxesFile;
        private readonly string _licenseKey;

        public TaxServer(int port, string taxesFile, string licenseKey)
        {
            _taxesFile = taxesFile;
            _licenseKey = licenseKey;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            string body;
            if (request.Headers["X-License-Key"] != _licenseKey)
            {
                response.StatusCode = 401;
                body = "{\"message\":\"Invalid license key\"}";
            }
            else if (request.HttpMethod == "GET" && request.Url.AbsolutePath.TrimEnd('/') == "/api/v1/tax")
            {
                body = File.ReadAllText(_taxesFile);
            }
            else
            {
                // Every other path gets 404 here, though the real API also serves shifts, receipts
                // and cashier sign-in. Only the tax list is answered.
                response.StatusCode = 404;
                body = "{\"message\":\"Not found\"}";
            }
            Console.WriteLine($"{request.HttpMethod} {request.Url.AbsolutePath} -> {response.StatusCode}");
            var bytes = Encoding.UTF8.GetBytes(body);
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        public void Dispose() => _listener.Close();
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: CheckBoxApi.exe PORT TAXES.json LICENSE-KEY");
                Environment.Exit(2);
            }
            using (new TaxServer(int.Parse(args[0]), args[1], args[2]))
            {
                Console.WriteLine($"CheckBox API stand-in on http://127.0.0.1:{args[0]}/api/v1/ (taxes from {args[1]})");
                new System.Threading.ManualResetEvent(false).WaitOne();
            }
        }
    }
}
