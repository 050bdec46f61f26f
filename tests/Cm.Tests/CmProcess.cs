using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Cm.Tests
{
    /// <summary>
    /// Runs the built cm as its users do, with HOME pointed at a fresh folder, so every test
    /// starts from an empty configuration and an empty stand-in server.
    /// </summary>
    public sealed class CmProcess : IDisposable
    {
        public string Home { get; } = Directory.CreateTempSubdirectory("cmtest").FullName;

        public (int Code, string Out, string Err) Run(params string[] args)
        {
            return RunIn(Home, null, args);
        }

        public (int Code, string Out, string Err) RunIn(string dir, string input, params string[] args)
        {
            // The program's own launcher, so that `cm location` names cm and not the dotnet host.
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "cm"))
            {
                WorkingDirectory = dir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (string arg in args)
                info.ArgumentList.Add(arg);
            info.Environment["HOME"] = Home;

            using Process process = Process.Start(info);
            if (input != null)
                process.StandardInput.Write(input);
            process.StandardInput.Close();
            Task<string> err = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(60000), "cm did not finish");
            return (process.ExitCode, output, err.Result);
        }

        /// <summary>
        /// Starts `cm api` on a free port of 127.0.0.1 with its input held open (a line on it stops
        /// the service) and returns once it listens. With tmp, its temporary files go there.
        /// </summary>
        public Process StartApi(out int port, string tmp = null)
        {
            using (TcpListener listener = new TcpListener(IPAddress.Loopback, 0))
            {
                listener.Start();
                port = ((IPEndPoint)listener.LocalEndpoint).Port;
            }

            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "cm"))
            {
                WorkingDirectory = Home,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.ArgumentList.Add("api");
            info.ArgumentList.Add("--port=" + port);
            info.Environment["HOME"] = Home;
            if (tmp != null)
            {
                info.Environment["TMPDIR"] = tmp;
                // The runtime's own diagnostic pipes would live in the temporary folder too.
                info.Environment["DOTNET_EnableDiagnostics"] = "0";
            }

            Process api = Process.Start(info);
            api.OutputDataReceived += (_, _) => { };
            api.ErrorDataReceived += (_, _) => { };
            api.BeginOutputReadLine();
            api.BeginErrorReadLine();

            for (int i = 0; i < 300 && !api.HasExited; i++)
            {
                try
                {
                    using TcpClient client = new TcpClient("127.0.0.1", port);
                    return api;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            Assert.Fail("cm api did not start listening");
            return null;
        }

        public void Dispose()
        {
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }
}
