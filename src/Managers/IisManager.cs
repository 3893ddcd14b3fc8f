using IXTEREN.Lib.Gmud.Models;
using JD.Util.Helpers;
using Microsoft.Extensions.Logging;
using System.Management.Automation;

namespace IXTEREN.Lib.Gmud.Managers
{
    /// <summary>
    /// Installs and restarts IIS and manages its application pools through the shared
    /// PowerShellManager and the WebAdministration module. Pool failures are logged and not rethrown.
    /// </summary>
    public class IisManager
    {
        private const string ModuloIIS = "WebAdministration";
        private readonly AppSettings _appSettings;
        private readonly UserManager _userManager;
        private readonly PowerShellManager _powerShellManager;
        private readonly ILogger<IisManager> _logger;

        public IisManager(AppSettings appSettings, UserManager userManager, PowerShellManager powerShellManager, ILogger<IisManager> logger)
        {
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _userManager = userManager ?? throw new ArgumentNullException(nameof(userManager));
            _powerShellManager = powerShellManager ?? throw new ArgumentNullException(nameof(powerShellManager));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _powerShellManager.ImportModules(ModuloIIS);
        }

        /// <summary>
        /// Installs the IIS role with ASP.NET 4.x and its management tools, then loads the IIS module
        /// that the role brings.
        /// </summary>
        public void Install()
        {
            _powerShellManager.InstallWindowsFeature("Web-Server,Web-Asp-Net45", "-IncludeManagementTools");
            _powerShellManager.ImportModules(ModuloIIS);
        }

        public void Restart()
        {
            _powerShellManager.ExecuteScript("Restart-Service -Name 'W3SVC' -Force", out bool hadErros);
            if (!hadErros)
            {
                _logger.LogInformation("IIS reiniciado com sucesso.");
            }
        }

        /// <summary>
        /// An existing pool is left as it is. The pool runs under the application user; an
        /// ASP.NET Core pool runs no managed code, the others run .NET Framework 4.
        /// </summary>
        public void CreatePool(string? name, bool aspNetCore = false)
        {
            var pool = WindowsServiceManager.EscapeQuotes(name!);
            if (ExecutarNoPool($"Get-WebAppPoolState -Name '{pool}'", name, "encontrado").Count > 0)
            {
                _logger.LogInformation("Pool '{Pool}' já existe. Pulando etapa de criação.", name);
                return;
            }

            var usuario = WindowsServiceManager.EscapeQuotes(_appSettings.AmbienteAtual.UsuarioAplicacoes);
            var senha = WindowsServiceManager.EscapeQuotes(_userManager.GetApplicationUserSecret().ToPlainString());
            var script = $@"
                New-WebAppPool -Name '{pool}'
                Set-ItemProperty 'IIS:\AppPools\{pool}' -Name managedRuntimeVersion -Value '{(aspNetCore ? "" : "v4.0")}'
                Set-ItemProperty 'IIS:\AppPools\{pool}' -Name processModel -Value @{{userName='{usuario}';password='{senha}';identityType=3}}";
            ExecutarNoPool(script, name, "criado");
        }

        public void StopPool(string name)
        {
            ExecutarNoPool($"Stop-WebAppPool -Name '{WindowsServiceManager.EscapeQuotes(name)}'", name, "parado");
        }

        public void StartPool(string name)
        {
            ExecutarNoPool($"Start-WebAppPool -Name '{WindowsServiceManager.EscapeQuotes(name)}'", name, "iniciado");
        }

        /// <summary>
        /// The description names the pool alone, so the user's password never reaches the log.
        /// </summary>
        private List<PSObject> ExecutarNoPool(string script, string? pool, string acao)
        {
            try
            {
                var resultado = _powerShellManager.ExecuteScript(script, out bool hadErros, $"Pool {pool}");
                if (!hadErros)
                {
                    _logger.LogInformation("Pool '{Pool}' {Acao}.", pool, acao);
                }

                return resultado;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erro no pool '{Pool}'.", pool);
                return [];
            }
        }
    }
}
