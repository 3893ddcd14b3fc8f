/*
 * Creates, checks, starts and stops Windows services by building PowerShell cmdlet text and
 * running it through the shared PowerShellManager. Each user value is embedded in a single-quoted
 * PowerShell string after EscapeQuotes. Failures are logged here and never rethrown; success
 * messages appear only when the run reported no errors, and unlike PowerShellManager.StartService
 * these calls are not retried.
 */
using JD.Util.Helpers;
using Microsoft.Extensions.Logging;
using System.Management.Automation;
using System.Security;

namespace IXTEREN.Lib.Gmud.Managers
{
    public class WindowsServiceManager
    {
        private readonly ILogger<WindowsServiceManager> _logger;
        private readonly PowerShellManager _powerShellManager;

        public WindowsServiceManager(ILogger<WindowsServiceManager> logger, PowerShellManager powerShellManager)
        {
            _logger = logger;
            _powerShellManager = powerShellManager;
        }

        internal static string EscapeQuotes(string value)
        {
            // Doubling a single quote is how a PowerShell single-quoted string holds one, e.g.
            // it's becomes it''s; null becomes an empty string.
            return (value ?? string.Empty).Replace("'", "''");
        }

        public bool ServiceExists(string serviceName)
        {
            List<PSObject> result;
            try
            {
                result = _powerShellManager.ExecuteScript($"Get-Service -Name '{EscapeQuotes(serviceName)}'");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erro ao verificar se serviço '{ServiceName}' existe.", serviceName);

                return false;
            }

            // Get-Service for a missing name writes a non-terminating error and returns nothing,
            // so the count is 0 and the result false; a thrown exception also gives false.
            return result.Count > 0;
        }

        public void CreateService(string serviceName, string displayName, string description, string exePath, string username, SecureString secret)
        {
            if (ServiceExists(serviceName))
            {
                _logger.LogInformation("Serviço '{ServiceName}' já existe. Pulando etapa de criação.", serviceName);
                return;
            }
            // The credential clause is added only for a non-empty username, so secret is read only
            // then; the password travels as plain text inside the script and is turned back into a
            // secure string by ConvertTo-SecureString.
            var credentialScript = string.IsNullOrEmpty(username) ? "" : $"-Credential (New-Object PSCredential ('{EscapeQuotes(username)}', (ConvertTo-SecureString '{EscapeQuotes(secret.ToPlainString())}' -AsPlainText -Force)))";
            // The executable path is quoted so that Windows reads a path with spaces as one file.
            var script = $@"
                New-Service -Name '{EscapeQuotes(serviceName)}' -DisplayName '{EscapeQuotes(displayName)}' -Description '{EscapeQuotes(description)}' -BinaryPathName '""{EscapeQuotes(exePath)}""' {credentialScript} -StartupType Automatic";
            
            try
            {
                // For exePath C:\My App\svc.exe the script holds -BinaryPathName '"C:\My
                // App\svc.exe"'; cmdlet errors are logged inside ExecuteScript and only suppress
                // the success message.
                _powerShellManager.ExecuteScript(script, out bool hadErros);
                if (!hadErros)
                {
                    _logger.LogInformation("Serviço '{ServiceName}' criado com sucesso.", serviceName);
                }
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so the method returns normally whether or not the
                // service was created.
                _logger.LogError(ex, "Error creating service '{ServiceName}'.", serviceName);
            }
        }

        /// <summary>
        /// Success is logged only when no errors were reported.
        /// </summary>
        public void StartService(string serviceName)
        {
            try
            {
                _powerShellManager.ExecuteScript($"Start-Service -Name '{EscapeQuotes(serviceName)}'", out bool hadErros);
                if (!hadErros)
                {
                    _logger.LogInformation("Serviço '{ServiceName}' iniciado com sucesso.", serviceName);
                }
            }
            catch (Exception ex)
            {
                // Logged and not rethrown; StopService handles failures the same way.
                _logger.LogError(ex, "Erro ao iniciar serviço '{ServiceName}'.", serviceName);

            }
        }

        /// <summary>
        /// Like StartService, success is logged only when no errors were reported.
        /// </summary>
        public void StopService(string serviceName)
        {
          

            try
            {
                _powerShellManager.ExecuteScript($"Stop-Service -Name '{EscapeQuotes(serviceName)}'", out bool hadErros);
                if (!hadErros)
                {
                    _logger.LogInformation("Serviço '{ServiceName}' parado com sucesso.", serviceName);

                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erro ao parar serviço '{ServiceName}'.", serviceName);
            }
        }
    }
}
