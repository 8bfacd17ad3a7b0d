using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using Xunit;

// The module keeps its default connection in a static field, shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace it.dorsarel.ps.mysql.Tests
{
    /// <summary>
    /// An in-process PowerShell with the built module imported, talking to the local server
    /// that scripts/start-server.sh starts; the MYSQL_* variables point it elsewhere.
    /// </summary>
    public sealed class PowerShellSession : IDisposable
    {
        public static readonly string Host = Setting("MYSQL_HOST", "127.0.0.1");
        public static readonly string Port = Setting("MYSQL_PORT", "3306");
        public static readonly string User = Setting("MYSQL_USER", "tester");
        public static readonly string Password = Setting("MYSQL_PASSWORD", "tester-password");

        public const string Connect =
            "Connect-MySqlServer -Server $env:MYSQL_HOST -Port $env:MYSQL_PORT -UserName $env:MYSQL_USER " +
            "-Password (ConvertTo-SecureString $env:MYSQL_PASSWORD -AsPlainText -Force)";

        private readonly PowerShell shell = PowerShell.Create();

        public PowerShellSession()
        {
            Environment.SetEnvironmentVariable("MYSQL_HOST", Host);
            Environment.SetEnvironmentVariable("MYSQL_PORT", Port);
            Environment.SetEnvironmentVariable("MYSQL_USER", User);
            Environment.SetEnvironmentVariable("MYSQL_PASSWORD", Password);

            // tests/bin/<configuration>/net10.0 -> src/bin/<configuration>/net10.0
            DirectoryInfo output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            string configuration = output.Parent.Name;
            string root = output.Parent.Parent.Parent.Parent.FullName;
            string module = Path.Combine(root, "src", "bin", configuration, output.Name, "MySqlCmdLet.dll");
            Run($"Import-Module '{module}'");
            Assert.Empty(Errors);
        }

        private static string Setting(string name, string fallback)
        {
            return Environment.GetEnvironmentVariable(name) ?? fallback;
        }

        public List<ErrorRecord> Errors { get; private set; } = new List<ErrorRecord>();

        /// <summary>Runs a script; its output comes back as strings, its errors stay in Errors.</summary>
        public List<string> Run(string script)
        {
            shell.Commands.Clear();
            shell.Streams.Error.Clear();
            shell.AddScript(script);
            List<string> output = shell.Invoke().Select(o => o?.ToString()).ToList();
            Errors = shell.Streams.Error.ToList();
            return output;
        }

        /// <summary>Runs a script on a fresh default connection and expects no error.</summary>
        public List<string> RunConnected(string script)
        {
            List<string> output = Run($"$null = {Connect}\n{script}");
            Assert.Empty(Errors.Select(e => e.ToString()));
            return output;
        }

        /// <summary>Runs SQL text through Invoke-MySqlScript, DELIMITER blocks included.</summary>
        public void RunSql(string sql)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, sql);
            RunConnected($"Invoke-MySqlScript -Path '{file}'");
            File.Delete(file);
        }

        public void Dispose()
        {
            Run("if ($null -ne [it.dorsarel.ps.mysql.ModuleVariables]::DefaultConnection) { $null = Disconnect-MySqlServer }");
            shell.Dispose();
        }
    }
}
