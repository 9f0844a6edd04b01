using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit.Sdk;

namespace HSDAQNet.Tests
{
    /// <summary>
    /// Starts a sample program as its users do (dotnet run --project), inside a pseudo-terminal
    /// made by script(1), since the programs read keys with Console.ReadKey.
    /// </summary>
    sealed class Terminal : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();

        public Terminal(string folder)
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "HSDAQ.slnx")))
                root = Path.GetDirectoryName(root);
            string configuration = typeof(Terminal).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>().Configuration;
            var info = new ProcessStartInfo("script", new[] { "-qec", $"dotnet run --no-build -c {configuration} --project {folder}", "/dev/null" })
            {
                WorkingDirectory = root,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            process = Process.Start(info);
            new Thread(() =>
            {
                char[] buffer = new char[65536];
                int n;
                while ((n = process.StandardOutput.Read(buffer, 0, buffer.Length)) > 0)
                    lock (output) output.Append(buffer, 0, n);
            }) { IsBackground = true }.Start();
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        public void Send(string keys)
        {
            process.StandardInput.Write(keys);
            process.StandardInput.Flush();
        }

        /// <summary>
        /// Waits until the program has printed text, and returns all it printed.
        /// </summary>
        public string WaitFor(string text, int seconds = 60)
        {
            DateTime until = DateTime.UtcNow.AddSeconds(seconds);
            string printed;
            while (!(printed = Output).Contains(text))
            {
                if (DateTime.UtcNow > until)
                    throw new XunitException($"\"{text}\" not printed; the program printed:\n{printed}");
                Thread.Sleep(100);
            }
            return printed;
        }

        /// <summary>
        /// Waits for the IP prompt and answers it.
        /// </summary>
        public void EnterIp(string ip)
        {
            WaitFor("Please Enter IP!!");
            Send(ip + "\n");
        }

        public void Dispose()
        {
            process.Kill(true);
            process.Dispose();
        }
    }
}
