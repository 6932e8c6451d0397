/*
 * Finds the solution root and the built dll of a project for the test's own build configuration,
 * then runs it with dotnet as a child process. Run waits for the program to end and returns its
 * exit code and output. Service starts a web program on a free loopback port, waits for a given
 * line on either output stream, and kills the whole process tree on Dispose.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;

namespace Allabex.Tests;

/// <summary>Runs the solution's built programs as processes, as their users do.</summary>
static class Programs
{
    /// <summary>
    /// Walks up from the test output folder to the folder containing Allabex.slnx; if none is
    /// found, it throws after passing the drive root.
    /// </summary>
    public static readonly string Root = FindRoot();

    /// <summary>
    /// Debug or Release, taken from this assembly, so the programs run are from the same build
    /// configuration.
    /// </summary>
    static readonly string Configuration =
        typeof(Programs).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>()!.Configuration;

    static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Allabex.slnx")))
            dir = dir.Parent!;
        return dir.FullName;
    }

    /// <summary>The built dll of the project in <paramref name="projectDir"/> (relative to the root).</summary>
    public static string Dll(string projectDir, string name) =>
        Path.Combine(Root, projectDir, "bin", Configuration, "net10.0", name + ".dll");

    static Process Start(string dll, string workDir, string[] args)
    {
        var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = workDir, RedirectStandardOutput = true, RedirectStandardError = true };
        psi.ArgumentList.Add(dll);
        foreach (var a in args)
            psi.ArgumentList.Add(a);
        return Process.Start(psi)!;
    }

    public static (int Exit, string Out, string Err) Run(string dll, string workDir, params string[] args)
    {
        using var p = Start(dll, workDir, args);
        // Both streams are read before waiting, so a child that fills a pipe cannot block.
        var output = p.StandardOutput.ReadToEndAsync();
        var error = p.StandardError.ReadToEndAsync();
        // After 120 seconds the whole tree is killed; the second wait ensures ExitCode can be
        // read.
        if (!p.WaitForExit(120_000))
            p.Kill(true);
        p.WaitForExit();
        return (p.ExitCode, output.Result, error.Result);
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // Port 0 lets the system pick a free port; the listener is stopped so the service can bind
        // to it.
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>A service started on a free loopback port; ready once it prints <c>readyLine</c>, stopped on Dispose.</summary>
    public sealed class Service : IDisposable
    {
        readonly Process _process;
        readonly StringBuilder _output = new();
        public string Url { get; }
        public string Output { get { lock (_output) return _output.ToString(); } }

        public Service(string dll, string readyLine, params string[] args)
        {
            Url = $"http://127.0.0.1:{FreePort()}";
            // The working folder is the temp folder, so the program has to find its files relative
            // to its own location.
            _process = Start(dll, Path.GetTempPath(), [.. args, "--urls", Url]);
            var ready = new TaskCompletionSource();
            DataReceivedEventHandler read = (_, e) =>
            {
                lock (_output) _output.AppendLine(e.Data);
                // TrySetResult keeps later matching lines from throwing once the service is ready.
                if (e.Data?.Contains(readyLine) == true) ready.TrySetResult();
            };
            _process.OutputDataReceived += read;
            _process.ErrorDataReceived += read;
            _process.EnableRaisingEvents = true;
            // An exit before the ready line fails the wait, and the captured output goes into the
            // message.
            _process.Exited += (_, _) => ready.TrySetException(new Exception("exited:\n" + Output));
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
            if (!ready.Task.Wait(TimeSpan.FromSeconds(90)))
                throw new TimeoutException("not ready:\n" + Output);
        }

        public void Dispose()
        {
            // Kill(true) also ends child processes, and the wait lets the port and files be
            // released before the next test.
            _process.Kill(true);
            _process.WaitForExit();
            _process.Dispose();
        }
    }
}
