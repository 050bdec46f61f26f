using System.Diagnostics;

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

        public void Dispose()
        {
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }
}
