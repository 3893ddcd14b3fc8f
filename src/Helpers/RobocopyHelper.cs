using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace IXTEREN.Lib.Gmud.Helpers
{
    /// <summary>
    /// Runs robocopy and logs its output. The exit code is not checked, and robocopy uses nonzero
    /// codes even for successful copies.
    /// </summary>
    public static class RobocopyHelper
    {
        public static void Run(string source, string destination, string options, ILogger logger)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = "robocopy",
                Arguments = $"{source} {destination} {options}",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using Process process = new Process();
            process.StartInfo = startInfo;
            process.OutputDataReceived += (sender, args) =>
            {
                if (args != null && !String.IsNullOrWhiteSpace(args.Data))
                {
                    logger.LogDebug("{0}", args.Data);
                }
            };
            process.ErrorDataReceived += (sender, args) =>
            {
                if (args != null && !String.IsNullOrWhiteSpace(args.Data))
                {
                    logger.LogError("ERROR: " + args.Data);
                }
            };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.WaitForExit();
        }
    }
}
