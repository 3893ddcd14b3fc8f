/*
 * Starts external processes. RunFromDir launches JD.SQL.exe from a given folder and returns its
 * exit code, and IsJDSQLInstalledAsDotNetTool checks the global dotnet tool list. RunProcess
 * streams the child's standard output to debug logs and its standard error to error logs while it
 * waits, and leaves judging the exit code to the caller.
 */
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace IXTEREN.Lib.Gmud.Helpers
{
    public static class JDSQLHelper
    {
        public static int RunFromDir(string diretorioJDSQL, string diretorioExecucao,  string options, ILogger logger)
        {
            // The execution directory is its own argument after -P, so a path with spaces stays whole.
            return RunProcess(logger, Path.Combine(diretorioJDSQL, "JD.SQL.exe"), options, "-P", diretorioExecucao);
        }

        private static int RunProcess(ILogger logger, string fileName, params string[] arguments)
        {
            logger.LogDebug("JD.SQL FileName: {0}", fileName);
            logger.LogDebug("JD.SQL args: {0}", string.Join(" ", arguments));
            // This constructor places each array element in ArgumentList, so each element, options
            // included, arrives as exactly one argument and is quoted as needed.
            var startInfo = new ProcessStartInfo(fileName, arguments)
            {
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
            // Asynchronous line reading can only begin after Start; the parameterless WaitForExit
            // also waits for the redirected streams to drain, so no log line is lost before
            // ExitCode is read.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.WaitForExit();

            return process.ExitCode;
        }

        public static bool IsJDSQLInstalledAsDotNetTool()
        {
            var psi = new ProcessStartInfo
            {
                FileName = "dotnet",
                Arguments = "tool list -g",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using Process process = new()
            {
                StartInfo = psi
            };

            process.Start();
            // Standard output is read to the end before WaitForExit, so the child cannot block on
            // a full output pipe while this call waits.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            // The match ignores case and succeeds when any line contains JD.SQL anywhere.
            return output.Split(Environment.NewLine)
                         .Any(line => line.ToUpper().Contains("JD.SQL"));

        }

    }
}
