/*
 * Checks the current environment's settings and a BPOServicos appsettings.json file, and reports
 * what is missing or invalid. ValidarConfiguracaoAmbiente only logs warnings: it checks the
 * folders and IIS pools needed by each product in the client's license, plus four settings every
 * client needs, and Escanear logs a header and then runs it. ValidarConfigBpoServicos runs three
 * steps in order: file checks, JSON deserialization, then field checks. Each step writes into the
 * shared _appSettingsConfigInfo, and the file text passes between steps through
 * _conteudoArquivoAppSettings. Calls on one instance share these fields, so one validation should
 * finish before the next starts.
 */
using IXTEREN.Lib.Gmud.Helpers;
using IXTEREN.Lib.Gmud.Interfaces;
using IXTEREN.Lib.Gmud.Models;
using JD.Clientes;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;

namespace IXTEREN.Lib.Gmud.Services;

/// <summary>
/// Serviço de diagnóstico para as aplicações IXTEREN.
/// </summary>
public class DoctorService : IDoctorService
{
    /// <summary>
    /// Holds the file text read by ExecutaValidacaoBase so ValidarConfigBpoServicos can deserialize
    /// it. It is assigned only after the path checks pass, and it is read only while the result is
    /// still valid.
    /// </summary>
    private string _conteudoArquivoAppSettings;
    private readonly AppSettings _appSettings;
    private readonly IUserInputService _userInputService;
    private readonly ILogger<DoctorService> _logger;
    /// <summary>
    /// The current environment, read on each use, so a later SetAmbienteAtual on the Ambientes
    /// list changes which environment this service checks.
    /// </summary>
    private Ambiente _ambiente => _appSettings.AmbienteAtual;
    /// <summary>
    /// The result of the validation in progress; each ValidarConfigBpoServicos call starts a new one.
    /// </summary>
    private AppSettingsConfigInfo _appSettingsConfigInfo = new();

    /// <summary>
    /// Inicializa uma nova instância da classe <see cref="DoctorService"/>.
    /// </summary>
    /// <param name="appSettings">Configurações da aplicação.</param>
    /// <param name="userInputService">Serviço para entrada de dados do usuário.</param>
    /// <param name="logger">Serviço de log.</param>
    /// <exception cref="ArgumentNullException">Se qualquer parâmetro necessário for nulo.</exception>
    public DoctorService(
        AppSettings appSettings,
        IUserInputService userInputService,
        ILogger<DoctorService> logger)
    {
        // Each dependency is checked once here, so the methods below use the fields without null
        // checks.
        _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
        _userInputService = userInputService ?? throw new ArgumentNullException(nameof(userInputService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// Valida a configuração do ambiente, verificando se todos os diretórios e pools necessários estão configurados.
    /// </summary>
    public void ValidarConfiguracaoAmbiente()
    {
        // Each product block runs only when the client's sigla includes that product. Every check
        // only logs a warning and never throws or returns, so one pass reports all missing
        // settings at once.
        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.ConsignadoCartaoAcesso))
        {
            if (string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppAcessoCartao))
                _logger.LogWarning("DiretorioWebAppAcessoCartao não configurado.");

            if (string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppFrontCartao))
                _logger.LogWarning("DiretorioWebAppFrontCartao não configurado.");

            // Pool names are required only when Ambiente.IsWindows() is true. On other systems
            // only the directories are reported.
            if (Ambiente.IsWindows() && string.IsNullOrWhiteSpace(_ambiente.PoolWebAppAcessoCartao))
                _logger.LogWarning("PoolWebAppAcessoCartao não configurado.");

            if (Ambiente.IsWindows() && string.IsNullOrWhiteSpace(_ambiente.PoolWebAppFrontCartao))
                _logger.LogWarning("PoolWebAppFrontCartao não configurado.");
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.ConsignadoCartaoBack))
        {
            if (string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppBackCartao))
                _logger.LogWarning("DiretorioWebAppBackCartao não configurado.");

            if (Ambiente.IsWindows() && string.IsNullOrWhiteSpace(_ambiente.PoolWebAppBackCartao))
                _logger.LogWarning("PoolWebAppBackCartao não configurado.");
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.ConsignadoSaqueAcesso))
        {
            if (string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppAcessoConsig))
                _logger.LogWarning("DiretorioWebAppAcessoConsig não configurado.");

            if (string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppFrontConsig))
                _logger.LogWarning("DiretorioWebAppFrontConsig não configurado.");

            if (Ambiente.IsWindows() && string.IsNullOrWhiteSpace(_ambiente.PoolWebAppAcessoConsig))
                _logger.LogWarning("PoolWebAppAcessoConsig não configurado.");

            if (Ambiente.IsWindows() && string.IsNullOrWhiteSpace(_ambiente.PoolWebAppFrontConsig))
                _logger.LogWarning("PoolWebAppFrontConsig não configurado.");
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.ConsignadoSaqueBack))
        {
            if (string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppBackConsig))
                _logger.LogWarning("DiretorioWebAppBackConsig não configurado.");

            if (Ambiente.IsWindows() && string.IsNullOrWhiteSpace(_ambiente.PoolWebAppBackConsig))
                _logger.LogWarning("PoolWebAppBackConsig não configurado.");
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.ConsignadoFGTSAcesso))
        {
            // The FGTS access folder and its pool are also gated on UsarNovoAcesso. With it false,
            // an empty DiretorioWebAppAcessoFGTS gives no warning, but the FGTS front folder is
            // still checked.
            if (string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppAcessoFGTS) && _ambiente.UsarNovoAcesso)
                _logger.LogWarning("DiretorioWebAppAcessoFGTS não configurado.");

            if (string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppFrontFGTS))
                _logger.LogWarning("DiretorioWebAppFrontFGTS não configurado.");

            if (Ambiente.IsWindows() && string.IsNullOrWhiteSpace(_ambiente.PoolWebAppAcessoFGTS) && _ambiente.UsarNovoAcesso)
                _logger.LogWarning("PoolWebAppAcessoFGTS não configurado.");

            if (Ambiente.IsWindows() && string.IsNullOrWhiteSpace(_ambiente.PoolWebAppFrontFGTS))
                _logger.LogWarning("PoolWebAppFrontFGTS não configurado.");
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.ConsignadoFGTSBack))
        {
            if (string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppBackFGTS))
                _logger.LogWarning("DiretorioWebAppBackFGTS não configurado.");

            if (Ambiente.IsWindows() && string.IsNullOrWhiteSpace(_ambiente.PoolWebAppBackFGTS))
                _logger.LogWarning("PoolWebAppBackFGTS não configurado.");
        }

        // These four settings are checked for every client, whatever products its license holds.
        if (string.IsNullOrWhiteSpace(_ambiente.DiretorioBPOServicos))
            _logger.LogWarning("DiretorioBPOServicos não configurado.");

        if (string.IsNullOrWhiteSpace(_ambiente.NomeServicoBPOServicos))
            _logger.LogWarning("NomeServicoBPOServicos não configurado.");

        if (string.IsNullOrWhiteSpace(_ambiente.DiretorioUDLs))
            _logger.LogWarning("DiretorioUDLs não configurado.");

        if (string.IsNullOrWhiteSpace(_ambiente.DiretorioJDSQL))
            _logger.LogWarning("DiretorioJDSQL não configurado.");
    }

    /// <summary>
    /// Valida a configuração do appsettings.json do BPOServicos.
    /// </summary>
    /// <param name="path">Caminho do appsettings.json.</param>
    /// <returns>Informações sobre a validade da configuração.</returns>
    public AppSettingsConfigInfo ValidarConfigBpoServicos(string path)
    {
        // A new result object on each call keeps errors from an earlier path out of this result.
        // The same instance is kept in the field for the helper methods and is returned.
        _appSettingsConfigInfo = new();

        ExecutaValidacaoBase(path);

        // This depends on ExecutaValidacaoBase calling SetInvalido on every failure: empty path,
        // missing file or empty content. Returning here keeps deserialization away from text that
        // was not read for this path.
        if (!_appSettingsConfigInfo.Valido)
        {
            return _appSettingsConfigInfo;
        }

        BpoServicosConfig? appSettings;
        try
        {
            // Malformed JSON makes Newtonsoft throw. The exception message becomes the reason the
            // result is invalid, so the exception never reaches the caller.
            appSettings = JsonConvert.DeserializeObject<BpoServicosConfig?>(_conteudoArquivoAppSettings);
        }
        catch (Exception ex)
        {
            _appSettingsConfigInfo.SetInvalido(ex.Message);
            return _appSettingsConfigInfo;
        }

        // DeserializeObject can return null without throwing, for example for the text "null", so
        // this case needs its own check outside the try.
        if (appSettings is null)
        {
            _appSettingsConfigInfo.SetInvalido("Impossível de carregar arquivo de configuração: Json inválido.");
            return _appSettingsConfigInfo;
        }

        // The field checks use AddError, which lets both the UDL message and the Produto message
        // appear in one result.
        ExecutaValidacaoComum(appSettings);

        return _appSettingsConfigInfo;
    }

    /// <summary>
    /// Executa validações básicas no caminho do arquivo de configuração.
    /// </summary>
    /// <param name="path">Caminho do appsettings.json.</param>
    private void ExecutaValidacaoBase(string path)
    {
        // A path made only of spaces passes this check and then fails at File.Exists below.
        if (string.IsNullOrEmpty(path))
        {
            _appSettingsConfigInfo.SetInvalido("Necessário informar o caminho do arquivo de configuração.");
            return;
        }

        // File.Exists returns false for a folder as well, so passing a directory instead of the
        // appsettings.json file stops here with this message.
        if (!System.IO.File.Exists(path))
        {
            _appSettingsConfigInfo.SetInvalido("Caminho do diretório não existe.");
            return;
        }

        _conteudoArquivoAppSettings = System.IO.File.ReadAllText(path);

        // Only completely empty text is rejected here. Text that is only whitespace is passed on
        // to deserialization.
        if (string.IsNullOrEmpty(_conteudoArquivoAppSettings))
        {
            _appSettingsConfigInfo.SetInvalido("Arquivo de configuração não possui nenhum conteúdo.");
        }
    }

    /// <summary>
    /// Executa validações comuns na configuração de aplicativos.
    /// </summary>
    /// <param name="appSettings">Configurações da aplicação.</param>
    private void ExecutaValidacaoComum(IAppSettings appSettings)
    {
        if (appSettings is null)
        {
            _appSettingsConfigInfo.SetInvalido("Impossível de carregar arquivo de configuração: Json inválido.");
            return;
        }

        // An empty DiretorioUdls and one that names no existing folder give different messages,
        // and at most one of the two is added.
        if (string.IsNullOrEmpty(appSettings.DiretorioUdls))
        {
            _appSettingsConfigInfo.AddError("Caminho das UDLS não informado. Necessário preencher propriedade 'DiretorioUdls' na raiz do objeto. ");
        }
        else if (!System.IO.Directory.Exists(appSettings.DiretorioUdls))
        {
            _appSettingsConfigInfo.AddError("Caminho das UDLS inválido. Necessário preencher propriedade 'DiretorioUdls' com um diretório válido. ");
        }

        // Only 1 and 2 are accepted. For example null, 0 or 3 each add the same error.
        if (appSettings.Produto is null or < 1 or > 2)
        {
            _appSettingsConfigInfo.AddError("Propriedade 'Produto' deve ter um valor inteiro válido: '1'- Emprestimo consignado ou '2' - Cartão consignado");
        }
    }

    /// <summary>
    /// Executa a análise do ambiente atual.
    /// </summary>
    /// <param name="path">Caminho opcional para verificação adicional.</param>
    public void Escanear(string path = "")
    {
        _logger.LogInformation("Inicio da analise do ambiente");

        // Sigla.Cliente is the shared value last set from an environment's license, by
        // Ambientes.SetAmbienteAtual or GmudService.InstallAsync.
        _logger.LogInformation("Cliente: {Cliente}", Sigla.Cliente);

        ValidarConfiguracaoAmbiente();
    }
}
