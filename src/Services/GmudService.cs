/*
 * Installs a product package into the selected environment, and fills in missing environment
 * folders by asking the user. InstallAsync first passes the options to PackageManager. It then
 * picks the environment and sets the shared client sigla from that environment's license. Next it
 * turns the package source into a folder and a product, and hands both to PackageManager.Install.
 * ConfigurarProdutos reads the current environment through _ambiente and prompts only for the
 * empty folders that the client's products need, plus three folders every client uses.
 */
using IXTEREN.Lib.Gmud.Helpers;
using IXTEREN.Lib.Gmud.Interfaces;
using IXTEREN.Lib.Gmud.Managers;
using IXTEREN.Lib.Gmud.Models;
using JD.Clientes;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace IXTEREN.Lib.Gmud.Services;

/// <summary>
/// Serviço para gerenciar operações relacionadas ao GMUD, incluindo instalação e configuração de produtos.
/// </summary>
public class GmudService : IInstallService
{
    private AppSettings _appSettings;
    private readonly IUserInputService _userInputService;
    private readonly IDoctorService _doctorService;
    private readonly ILogger<GmudService> _logger;
    private readonly IisManager _iisManager;
    private readonly WindowsServiceManager _windowsServiceManager;
    private readonly DownloadManager _downloadManager;
    private readonly PackageManager _packageManager;
    /// <summary>
    /// The current environment, read on each use, so ConfigurarProdutos works on the one that
    /// InstallAsync or the caller chose last.
    /// </summary>
    private Ambiente _ambiente => _appSettings.AmbienteAtual;

    /// <summary>
    /// Inicializa uma nova instância da classe <see cref="GmudService"/>.
    /// </summary>
    /// <param name="appSettings">Configurações da aplicação.</param>
    /// <param name="iisManager">Gerenciador de IIS.</param>
    /// <param name="windowsServiceManager">Gerenciador de serviços do Windows.</param>
    /// <param name="userInputService">Serviço para entrada de dados do usuário.</param>
    /// <param name="doctorService">Serviço de diagnóstico.</param>
    /// <param name="logger">Serviço de log.</param>
    /// <param name="downloadManager">Gerenciador de download.</param>
    /// <param name="packageManager">Gerenciador de pacotes.</param>
    /// <exception cref="ArgumentNullException">Se qualquer parâmetro necessário for nulo.</exception>
    public GmudService(
        AppSettings appSettings,
        IisManager iisManager,
        WindowsServiceManager windowsServiceManager,
        IUserInputService userInputService,
        IDoctorService doctorService,
        ILogger<GmudService> logger,
        DownloadManager downloadManager,
        PackageManager packageManager)
    {
        // Every dependency is checked once here, so a missing registration fails at construction
        // and not during an install.
        _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
        _userInputService = userInputService ?? throw new ArgumentNullException(nameof(userInputService));
        _doctorService = doctorService ?? throw new ArgumentNullException(nameof(doctorService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _iisManager = iisManager ?? throw new ArgumentNullException(nameof(iisManager));
        _windowsServiceManager = windowsServiceManager ?? throw new ArgumentNullException(nameof(windowsServiceManager));
        _downloadManager = downloadManager ?? throw new ArgumentNullException(nameof(downloadManager));
        _packageManager = packageManager ?? throw new ArgumentNullException(nameof(packageManager));
    }

    /// <summary>
    /// Instala a aplicação de acordo com as opções fornecidas.
    /// </summary>
    /// <param name="installOptions">Opções de instalação.</param>
    /// <returns>True se a instalação for bem-sucedida, caso contrário, False.</returns>
    public async Task<bool> InstallAsync(IGmudOptions installOptions)
    {
        // The options reach PackageManager before any of its validation or install calls in this
        // method.
        _packageManager.SetInstallOptions(installOptions);

        // A named environment is used when one is given. Ambientes.SetAmbienteAtual falls back to
        // the first environment when no environment has that name.
        if (!string.IsNullOrWhiteSpace(installOptions.Ambiente))
            _appSettings.Ambientes.SetAmbienteAtual(installOptions.Ambiente);
        else
        {
            // With two or more environments configured and no name given, the install stops with
            // ArgumentException. With exactly one environment, that one is selected.
            if (string.IsNullOrWhiteSpace(installOptions.Ambiente) && _appSettings.Ambientes.Count() > 1)
                throw new ArgumentException("Parametro ambiente é obrigatório quando houverem multiplos ambientes configurados");

            _appSettings.Ambientes.SetAmbienteAtual(_appSettings.Ambientes[0].Nome);
        }

        // The sigla comes from the license of the environment just selected. It is the shared
        // value that the log line below and DoctorService.Escanear read.
        Sigla.DefineCliente(_appSettings.AmbienteAtual.Licença.DefineSiglaCliente());

        // Disabling both pool options only logs a warning, and the install goes on.
        if (installOptions.RecyclePool == false && installOptions.RestartPool == false)
            _logger.LogWarning("As opções recyclePool e restartPool foram desabilitadas");

        _logger.LogInformation("Cliente: {Cliente}", Sigla.Cliente);

        (string Path, ProdutoIXTEREN? Product) packageInfo = installOptions.Path.StartsWith("https")
            ? await _packageManager.ValidateURLAndDownloadPackage(installOptions.Path, installOptions.SobrescreverDownload)
            : installOptions.Path.EndsWith(".zip")
            ? _packageManager.ValidateZipFileAndExtractPackage(installOptions.Path)
            : _packageManager.ValidateDirectory(installOptions.Path);

        // The source was resolved in order. A path starting with "https" is downloaded, even if it
        // ends in .zip. A path ending in ".zip", such as C:\pkg\app.zip, is extracted. Anything
        // else is treated as a folder. Both checks are case-sensitive, so "C:\pkg\app.ZIP" is
        // treated as a folder. A package whose product can't be identified returns false and is
        // logged, not thrown.
        if (!packageInfo.Product.HasValue)
        {
            _logger.LogError("Produto não identificado");
            return false;
        }

        // The path checked is the one the PackageManager step returned, which may be a download or
        // extraction folder and not the input path.
        if (!Directory.Exists(packageInfo.Path))
        {
            _logger.LogError("Diretorio não existe");
            return false;
        }

        // The outcome of PackageManager.Install is returned unchanged as the result of the whole
        // install.
        return _packageManager.Install(packageInfo.Path, packageInfo.Product.Value);
    }

    /// <summary>
    /// Configura os produtos de acordo com o ambiente atual.
    /// </summary>
    public void ConfigurarProdutos()
    {
        // Each product prompts only for folders that are still empty, so values already configured
        // are never overwritten.
        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.ConsignadoCartaoAcesso) && string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppAcessoCartao))
            _ambiente.DiretorioWebAppAcessoCartao = _userInputService.GetValidPath("Informe o diretório do WebAppAcessoCartao: ");

        // Each check reads the current environment again through _ambiente, so all prompts apply
        // to the same environment only while no other code changes the selection.
        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.ConsignadoCartaoBack) && string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppBackCartao))
            _ambiente.DiretorioWebAppBackCartao = _userInputService.GetValidPath("Informe o diretório do WebAppBackCartao: ");

        // The front folders are asked for under the access products, not under separate front
        // products. Cartão, Saque and FGTS all follow this pairing.
        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.ConsignadoCartaoAcesso) && string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppFrontCartao))
            _ambiente.DiretorioWebAppFrontCartao = _userInputService.GetValidPath("Informe o diretório do WebAppFrontCartao: ");

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.ConsignadoSaqueAcesso) && string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppAcessoConsig))
            _ambiente.DiretorioWebAppAcessoConsig = _userInputService.GetValidPath("Informe o diretório do WebAppAcessoConsig: ");

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.ConsignadoSaqueBack) && string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppBackConsig))
            _ambiente.DiretorioWebAppBackConsig = _userInputService.GetValidPath("Informe o diretório do WebAppBackConsig: ");

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.ConsignadoSaqueAcesso) && string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppFrontConsig))
            _ambiente.DiretorioWebAppFrontConsig = _userInputService.GetValidPath("Informe o diretório do WebAppFrontConsig: ");

        // Unlike DoctorService's warning, this prompt does not depend on UsarNovoAcesso. The FGTS
        // access folder is asked for whenever it is empty and the product is licensed.
        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.ConsignadoFGTSAcesso) && string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppAcessoFGTS))
            _ambiente.DiretorioWebAppAcessoFGTS = _userInputService.GetValidPath("Informe o diretório do WebAppAcessoFGTS: ");

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.ConsignadoFGTSBack) && string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppBackFGTS))
            _ambiente.DiretorioWebAppBackFGTS = _userInputService.GetValidPath("Informe o diretório do WebAppBackFGTS: ");

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.ConsignadoFGTSAcesso) && string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppFrontFGTS))
            _ambiente.DiretorioWebAppFrontFGTS = _userInputService.GetValidPath("Informe o diretório do WebAppFrontFGTS: ");

        // These three folders are asked for whatever products the client has. The answers are only
        // set on the environment object, and nothing in this method writes them to disk.
        if (string.IsNullOrWhiteSpace(_ambiente.DiretorioBPOServicos))
            _ambiente.DiretorioBPOServicos = _userInputService.GetValidPath("Informe o diretório da BPOServicos: ");

        if (string.IsNullOrWhiteSpace(_ambiente.DiretorioUDLs))
            _ambiente.DiretorioUDLs = _userInputService.GetValidPath("Informe o diretório das UDLs: ");

        if (string.IsNullOrWhiteSpace(_ambiente.DiretorioJDSQL))
            _ambiente.DiretorioJDSQL = _userInputService.GetValidPath("Informe o diretório da JD.SQL: ");
    }
}
