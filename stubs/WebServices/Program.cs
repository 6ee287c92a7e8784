// Stand-in for the diagnostics web services, which cannot be reached from here: an HTTP server on
// 127.0.0.1 that keeps the JSON body of every POST as a file in a data folder and answers 200, and
// answers every GET, whatever its path, with the latest version given on its command line. Started
// with "fail", it answers 500 to every request, still keeping what it receives.
// Usage: dotnet WebServicesStandIn.dll <port> <data folder> <latest version> [fail]
using System;
using System.IO;
using System.Net;
using System.Text;

int port = int.Parse(args[0]);
string folder = Directory.CreateDirectory(args[1]).FullName;
string latestVersion = args[2];
bool fail = args.Length > 3 && args[3] == "fail";

HttpListener listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
listener.Start();
Console.WriteLine("Escuchando en http://127.0.0.1:" + port + "/");
for (int received = 1; ; )
{
    HttpListenerContext context = listener.GetContext();
    byte[] answer = new byte[0];
    if (context.Request.HttpMethod == "POST")
    {
        using StreamReader body = new StreamReader(context.Request.InputStream, Encoding.UTF8);
        string name = received++.ToString("D4") + context.Request.Url.AbsolutePath.Replace('/', '_') + ".json";
        File.WriteAllText(Path.Combine(folder, name), body.ReadToEnd());
    }
    else
    {
        answer = Encoding.UTF8.GetBytes(latestVersion);
    }
    context.Response.StatusCode = fail ? 500 : 200;
    if (!fail)
        context.Response.OutputStream.Write(answer);
    context.Response.Close();
}
