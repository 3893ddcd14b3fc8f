/*
 * Checks deployment package URLs, zip file names and directory names against named-group regexes
 * and returns the captured parts through out parameters. Each Validate method clears its outputs,
 * matches, copies the groups and then runs follow-up checks. A true result requires the branch to
 * be exactly "HML" or "PRD", because any branch for which IsValidBranchEnvironmentName returns
 * true is rejected. URLs also need a client that passes IsValidClient and parses as
 * Clientes.Lanlalor.
 */
using IXTEREN.Lib.Gmud.Helpers;
using static JD.Clientes.Sigla;
using System.Text.RegularExpressions;

namespace IXTEREN.Lib.Gmud.Validators
{
    public class PathValidator
    {
        /// <summary>
        /// These fragments are concatenated into all three regexes, so editing one changes every
        /// pattern that uses it.
        /// </summary>
        private static readonly string BaseUrlPattern = @"^https:\/\/sistema\.entregas\.example\/Entregas\/";
        private static readonly string ClientNamePattern = @"(?<ClientName>[A-Za-z0-9_\-]+)";
        private static readonly string SolutionNamePattern = @"(?<SolutionName>[A-Za-z0-9_\-\.]+)";
        private static readonly string VersionPattern = @"(?<Version>[0-9]+\.[0-9]+\.[0-9]+\.[0-9]+)";
        private static readonly string BranchPattern = @"(?<Branch>[A-Za-z0-9_\-]+)";
        private static readonly string FileExtensionPattern = @"\.zip$";

        private static readonly Regex UrlRegex = new Regex(
            BaseUrlPattern + ClientNamePattern + @"\/" + SolutionNamePattern + "-" + VersionPattern + "-" + BranchPattern + FileExtensionPattern,
            RegexOptions.Compiled);

        /// <summary>
        /// Anchored only at the end, so a full path that ends in the file name still matches.
        /// </summary>
        private static readonly Regex FileNameRegex = new Regex(
            SolutionNamePattern + "-" + VersionPattern + "-" + BranchPattern + FileExtensionPattern,
            RegexOptions.Compiled);

        private static readonly Regex DirectoryRegex = new Regex(
            SolutionNamePattern + "-" + ClientNamePattern + "-v" + VersionPattern + "-" + BranchPattern,
            RegexOptions.Compiled);

        public static bool ValidateUrl(string url, out string clientName, out string solutionName, out string version, out string branch)
        {
            // A failed match leaves all four outputs empty. A match that fails a later check still
            // returns the parsed values.
            clientName = solutionName = version = branch = string.Empty;
            var match = UrlRegex.Match(url);

            if (match.Success)
            {
                bool valid = true;
                clientName = match.Groups["ClientName"].Value;
                solutionName = match.Groups["SolutionName"].Value;
                version = match.Groups["Version"].Value;
                branch = match.Groups["Branch"].Value;

                // Validações do nome do branch
                if (IsValidBranchEnvironmentName(branch))
                {
                    // Reached for any branch other than exactly "HML" or "PRD".
                    valid = false;
                }

                // Validação de clientName
                if (valid && !clientName.IsValidClient())
                    valid = false;

                // Only reached once the client is known to be valid. The parsed client must also
                // be Lanlalor.
                if (valid && !(clientName.TryParseCliente(out var cliente) && cliente is Clientes.Lanlalor))
                    valid = false;

                return valid;
            }

            return false;
        }

        public static bool ValidateDirectory(string path, out string clientName, out string solutionName, out string version, out string branch)
        {
            clientName = solutionName = version = branch = string.Empty;
            var match = DirectoryRegex.Match(path);

            if (match.Success)
            {
                bool valid = true;
                clientName = match.Groups["ClientName"].Value;
                solutionName = match.Groups["SolutionName"].Value;
                version = match.Groups["Version"].Value;
                branch = match.Groups["Branch"].Value;

                // Directories require a valid client, but unlike URLs they do not restrict it to
                // Lanlalor.
                if (!clientName.IsValidClient())
                    valid = false;

                // Both checks run whatever the other returns, so their order does not change the
                // result.
                if (IsValidBranchEnvironmentName(branch))
                {
                    valid = false;
                }

                return valid;
            }

            return false;
        }

        public static bool ValidateFile(string path, out string solutionName, out string version, out string branch)
        {
            solutionName = version = branch = string.Empty;
            var match = FileNameRegex.Match(path);

            if (match.Success)
            {
                bool valid = true;
                solutionName = match.Groups["SolutionName"].Value;
                version = match.Groups["Version"].Value;
                branch = match.Groups["Branch"].Value;
                if (IsValidBranchEnvironmentName(branch))
                {
                    valid = false;
                }
                return valid;
            }

            return false;
        }

        public static bool IsValidBranchEnvironmentName(string name)
        {
            // The comparison is ordinal and case-sensitive, so "hml" yields true and the Validate
            // methods reject it.
            return !(name == "HML" || name == "PRD");
        }
    }
}
