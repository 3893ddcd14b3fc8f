/*
 * Runs PowerShell scripts in-process through one shared PowerShell instance bound to a runspace
 * opened with ServerManager imported and the process execution policy relaxed. Every script call
 * goes through ExecuteScript, which resets that instance, invokes, logs each error record and
 * reports whether errors occurred, rethrowing any exception after logging it. ImportModules swaps
 * in a fresh runspace, and StartService and StopService wrap ExecuteScript in a retry policy that
 * reacts only to thrown exceptions. Calls share one runspace, so state a script leaves behind is
 * visible to the next script.
 */
using Microsoft.Extensions.Logging;
using Polly;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Runtime.InteropServices;

namespace IXTEREN.Lib.Gmud.Managers
{
    public class PowerShellManager
    {
        private readonly ILogger<PowerShellManager> _logger;
        private Runspace _runspace;
        private PowerShell _powershell;
        private Polly.Retry.RetryPolicy _retryPolicy;
        public PowerShellManager(ILogger<PowerShellManager> logger)
        {
            _logger = logger;
            // _logger must be assigned before this call because CreateRunspace logs import errors
            // through it.
            _runspace = CreateRunspace();
            _powershell = PowerShell.Create();
            _powershell.Runspace = _runspace;

            _retryPolicy = Polly.Policy
                .Handle<Exception>()
                .WaitAndRetry(3, attempt => TimeSpan.FromSeconds(10 * attempt), (exception, timeSpan, context) =>
                {
                    _logger.LogWarning("Retrying due to: " + exception.Message);
                });
        }

        private Runspace CreateRunspace(params string[] modules)
        {
            var runspace = RunspaceFactory.CreateRunspace();
            runspace.Open();

            using (PowerShell ps = PowerShell.Create())
            {
                ps.Runspace = runspace;
                ps.AddScript("Set-ExecutionPolicy Unrestricted -Scope Process -Force");
                ps.Invoke();
                ps.Commands.Clear();
                // The execution policy's errors are cleared, so only the imports' errors are logged.
                ps.Streams.ClearStreams();
                ps.AddScript("Import-Module ServerManager");
                // Each module name is inserted unquoted after Import-Module, and all imports run
                // in the single Invoke below.
                foreach (var module in modules)
                {
                    ps.AddScript($"Import-Module {module}");
                }
                ps.Invoke();
                foreach (var error in ps.Streams.Error)
                {
                    _logger.LogError("Erro ao importar módulo: {Erro}", error);
                }
            }

            return runspace;
        }

        public void InstallWindowsFeature(string featureName, string options = "")
        {
            try
            {
                // Success is logged only when the cmdlet reported no errors; ExecuteScript logs them.
                ExecuteScript($"Install-WindowsFeature -Name {featureName} {options}", out bool hadErros);
                if (!hadErros)
                {
                    _logger.LogInformation("Successfully installed Windows feature: {FeatureName}", featureName);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to install Windows feature: {FeatureName}", featureName);
                throw;
            }
        }

        public List<PSObject> ExecuteScript(string script, string description = "")
        {
            return ExecuteScript(script, out _, description);
        }

        public List<PSObject> ExecuteScript(string script, out bool hadErros, string description = "")
        {
            if (string.IsNullOrWhiteSpace(description))
            {
                // Without a description, the first and last five characters are logged, e.g.
                // "Start-Service -Name 'X'" gives "Start ... e 'X'"; a script shorter than five
                // characters makes Substring throw here.
                description = $"{script.Substring(0, 5)} ... {script.Substring(script.Length - 5, 5)}";
            }
            // Commands and streams are cleared first because the shared PowerShell instance keeps
            // the previous call's commands and errors.
            _powershell.Commands.Clear();
            _powershell.Streams.ClearStreams();
            _powershell.AddScript(script);

            try
            {
                _logger.LogDebug("Invoking script: {0}", description);
                Collection<PSObject> psResults = _powershell.Invoke();
                // HadErrors covers non-terminating errors that do not throw, which is why it is
                // reported separately from the results.
                hadErros = _powershell.HadErrors;
                if (!hadErros)
                {
                    _logger.LogDebug("Sucessfully invoked script: {0}", description);
                }
                else
                {
                    _logger.LogError("Error while executing script: {0}", description);
                    foreach (var error in _powershell.Streams.Error)
                    {
                        _logger.LogError(error.ToString());
                    }
                }
                return psResults.ToList();

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to execute script: {0}", description);
                throw;
            }
        }

        /// <summary>
        /// Opens a new runspace with these modules and switches to it; the previous runspace is
        /// then closed and released.
        /// </summary>
        public void ImportModules(params string[] modulesName)
        {
            var anterior = _runspace;
            // The new runspace imports ServerManager plus only the names given here; modules from
            // an earlier ImportModules call are not carried over.
            _runspace = CreateRunspace(modulesName);
            _powershell.Runspace = _runspace;
            anterior.Dispose();
        }

        public void Dispose()
        {

            // The runspace is closed and released before the PowerShell instance; after this the
            // object cannot run scripts.
            if (_runspace != null)
            {
                _runspace.Close();
                _runspace.Dispose();
            }

            if (_powershell != null)
            {
                _powershell.Dispose();
            }

        }

        public bool StartService(string serviceName)
        {
            // The lambda returns hasErrors, so true means the cmdlet reported errors, not that the
            // service started; errors that do not throw are not retried.
            return _retryPolicy.Execute(() =>
            {
                ExecuteScript($"Start-Service -Name '{(serviceName ?? string.Empty).Replace("'", "''")}'", out bool hasErrors);
                return hasErrors;
            });
        }

        public bool StopService(string serviceName)
        {
            // As in StartService, true means errors were reported, and only thrown exceptions
            // trigger a retry.
            return _retryPolicy.Execute(() =>
            {
                ExecuteScript($"Stop-Service -Name '{(serviceName ?? string.Empty).Replace("'", "''")}'", out bool hasErrors);
                return hasErrors;
            });
        }
    }
}
