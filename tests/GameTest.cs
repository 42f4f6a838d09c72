/*
 * Gives each test a fresh shared state: the constructor resets the host and the static car lists,
 * fixes the random seed, registers the scenes and captures console output. Run then sends commands
 * through Program.Run and returns only the text printed since the last call. ServeDocument
 * optionally stands up a local HTTP server for the web request stub to reach. Parallel runs are
 * turned off for the assembly because all of this state is static.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from a reset engine with the example's scenes, and runs the example's commands.
/// </summary>
public abstract class GameTest : IDisposable
{
    readonly StringWriter output = new StringWriter();
    HttpListener server;
    int mark;

    protected GameTest()
    {
        Host.Reset();
        LoadPlayerCars.PlayerCars = null;
        LoadPlayerCars.ChangableWheels = null;
        // Points every web request at port 9 on the loopback address, so no real host is contacted
        // unless ServeDocument sets a served origin.
        Environment.SetEnvironmentVariable("WEB_ORIGIN", "http://127.0.0.1:9");
        unsetenv("PARENT_LOCATION");
        // A fixed seed makes random draws repeat from run to run.
        UnityEngine.Random.InitState(7);
        Scenes.Register();
        // Everything printed goes into output, which Run slices by mark.
        Console.SetOut(output);
    }

    public void Dispose() => server?.Close();

    /// <summary>
    /// The page stand-in reads the process's own environment, which Environment.SetEnvironmentVariable leaves alone.
    /// </summary>
    [DllImport("libc")]
    protected static extern int setenv(string name, string value, int overwrite);

    [DllImport("libc")]
    static extern int unsetenv(string name);

    /// <summary>
    /// Runs the commands and answers what was printed since the last call.
    /// </summary>
    protected string Run(params string[] commands)
    {
        foreach (var command in commands) Program.Run(command);
        // If the first call printed 10 characters, mark becomes 10 and the next call returns only
        // what follows them.
        var printed = output.ToString().Substring(mark);
        mark += printed.Length;
        return printed;
    }

    /// <summary>
    /// Serves the settings document on 127.0.0.1, where WEB_ORIGIN points.
    /// </summary>
    protected void ServeDocument(string json)
    {
        // Binding to port 0 lets the system pick a free port, and stopping the listener frees it
        // for HttpListener.
        var port = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        port.Start();
        string origin = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
        port.Stop();
        server = new HttpListener();
        server.Prefixes.Add(origin);
        server.Start();
        Environment.SetEnvironmentVariable("WEB_ORIGIN", origin);
        Task.Run(async () =>
        {
            while (server.IsListening)
            {
                var context = await server.GetContextAsync();
                // Only a path ending in the settings document's path gets the JSON; any other path
                // gets an empty body, which is answered with 404, as is an empty json.
                var body = Encoding.UTF8.GetBytes(context.Request.Url.AbsolutePath.EndsWith("/webgl/docs/cars-multiplayer.json") ? json : "");
                context.Response.StatusCode = body.Length > 0 ? 200 : 404;
                context.Response.OutputStream.Write(body);
                context.Response.Close();
            }
        });
    }

    /// <summary>
    /// Matches by name or by tag and takes the first in SceneObjects order; it gives null when
    /// nothing matches, so Find&lt;T&gt; then throws.
    /// </summary>
    protected static GameObject Find(string name) => Host.SceneObjects().FirstOrDefault(g => g.name == name || g.tag == name);
    protected static T Find<T>(string name) => Find(name).GetComponent<T>();

    /// <summary>
    /// Public and private instance fields are both found; an unknown name makes GetField return
    /// null, so SetValue throws.
    /// </summary>
    protected static void SetField(object target, string name, object value) =>
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
}
