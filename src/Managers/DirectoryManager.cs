using IXTEREN.Lib.Gmud.Models;
using Microsoft.Extensions.Logging;
using System.Security.AccessControl;

namespace IXTEREN.Lib.Gmud.Managers
{
    /// <summary>
    /// Gives the environment's application user modify rights on folders. Windows only; on other
    /// hosts it only logs and returns.
    /// </summary>
    public class DirectoryManager
    {
        private readonly AppSettings _appSettings;
        private readonly ILogger<DirectoryManager> _logger;

        public DirectoryManager(AppSettings appSettings, ILogger<DirectoryManager> logger)
        {
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// The rule is inherited by every subfolder and file.
        /// </summary>
        public void AddDirectorySecurity(string path)
        {
            if (!Ambiente.IsWindows())
            {
                _logger.LogError("Definição de permissões em diretórios é apenas suportada no Windows.");
                return;
            }

            var usuario = _appSettings.AmbienteAtual.UsuarioAplicacoes;
            var diretorio = new DirectoryInfo(path);
            var seguranca = diretorio.GetAccessControl();
            seguranca.AddAccessRule(new FileSystemAccessRule(usuario, FileSystemRights.Modify,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));
            diretorio.SetAccessControl(seguranca);
            _logger.LogInformation("Permissão concedida ao usuário '{Usuario}' no diretório '{Path}'.", usuario, path);
        }
    }
}
