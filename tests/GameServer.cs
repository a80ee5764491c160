/*
 * Serves a temporary folder over HTTP on a free loopback port so code under test can fetch game
 * files from it, and records every requested path. The constructor picks the port, starts the
 * listener, exports its host and port through WWW_HOST and starts Serve on a pool thread. Serve
 * answers one request at a time until the listener closes. SetLevels writes the files, and
 * Requested is shared between Serve and the test thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// The game server's files in a temporary folder, served over HTTP on 127.0.0.1; WWW_HOST points at it
sealed class GameServer : IDisposable
{
    public string Root = Directory.CreateTempSubdirectory().FullName;
    public List<string> Requested = new List<string>();
    private HttpListener listener = new HttpListener();

    public GameServer()
    {
        // Binding port 0 makes the OS choose a free port, which is then released so HttpListener
        // can take it.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();

        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        // Host and port only, with no scheme, and set for the whole process.
        Environment.SetEnvironmentVariable("WWW_HOST", "127.0.0.1:" + port);
        Task.Run(Serve);
    }

    // updates.php with these lines, and a level file for each
    public void SetLevels(params string[] lines)
    {
        Directory.CreateDirectory(Path.Combine(Root, "gameadmin", "gamefiles"));
        File.WriteAllText(Path.Combine(Root, "gameadmin", "updates.php"), string.Join("\n", lines));

        foreach (string line in lines)
        {
            // The level name is the text before the first '|', so "one|x" writes gamefiles/one
            // containing "map one".
            string name = line.Split('|')[0];
            File.WriteAllText(Path.Combine(Root, "gameadmin", "gamefiles", name), "map " + name);
        }
    }

    private void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;

            try
            {
                context = listener.GetContext();
            }
            catch (HttpListenerException)
            {
                // GetContext throwing HttpListenerException, as after Dispose closes the listener,
                // ends the task.
                return;
            }

            string path = context.Request.Url.AbsolutePath;
            // Locked because Serve adds from its own thread while tests may read.
            lock (Requested)
            {
                Requested.Add(path);
            }

            // AbsolutePath starts with '/', so plain concatenation maps "/gameadmin/updates.php"
            // under Root.
            if (File.Exists(Root + path))
            {
                context.Response.OutputStream.Write(File.ReadAllBytes(Root + path));
            }
            else
            {
                // A missing file gets a 404 with an empty body.
                context.Response.StatusCode = 404;
            }

            context.Response.Close();
        }
    }

    public void Dispose()
    {
        listener.Close();
    }
}
