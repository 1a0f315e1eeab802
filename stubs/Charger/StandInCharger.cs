/*
 * Stand-in for a wall charger, a device we do not have: an HTTP server on 127.0.0.1 that serves
 * GET /api/1/NAME from NAME.json in a folder, read again on every request, so a run can change the
 * charger's state while the driver polls. A missing file answers 404.
 * Run: Charger PORT FOLDER
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

public sealed class StandInCharger : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly string folder;

    public StandInCharger(int port, string folder)
    {
        this.folder = folder;
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        new Thread(serve) { IsBackground = true }.Start();
    }

    public void Dispose() => listener.Close();

    private void serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); } catch (Exception) { return; }
            string path = context.Request.Url.AbsolutePath;
            string file = Path.Combine(folder, Path.GetFileName(path) + ".json");
            bool found = context.Request.HttpMethod == "GET" && path.StartsWith("/api/1/") && File.Exists(file);
            byte[] body = found ? File.ReadAllBytes(file) : Encoding.UTF8.GetBytes("{}");
            context.Response.StatusCode = found ? 200 : 404;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body);
            context.Response.Close();
        }
    }

    public static void Main(string[] args)
    {
        using StandInCharger charger = new StandInCharger(int.Parse(args[0]), args[1]);
        Console.WriteLine($"stand-in charger on 127.0.0.1:{args[0]} serving {args[1]}");
        Thread.Sleep(Timeout.Infinite);
    }
}
