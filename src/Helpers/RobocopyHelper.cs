using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace IXTEREN.Lib.Gmud.Helpers
{
    /// <summary>
    /// Runs robocopy and logs its output. Robocopy uses nonzero codes even for successful copies;
    /// only a code of 8 or more means that the copy failed.
    /// </summary>
    public static class RobocopyHelper
    {
        public static void Run(string source, string destination, string options, ILogger logger)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = "robocopy",
                Arguments = $"{EntreAspas(source)} {EntreAspas(destination)} {options}",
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

            if (process.ExitCode >= 8)
            {
                throw new IOException($"Robocopy falhou com código {process.ExitCode} ao copiar '{source}' para '{destination}'.");
            }
        }

        /// <summary>
        /// Quotes a path so that its spaces do not split it; a trailing backslash is doubled so that
        /// it does not escape the closing quote.
        /// </summary>
        private static string EntreAspas(string caminho)
        {
            return $"\"{caminho}{(caminho.EndsWith('\\') ? "\\" : string.Empty)}\"";
        }
    }
}
