/*
 * Configures one or more environments from the application settings on a Windows host. It prompts
 * for missing product directories and credentials, then creates the application user, folders with
 * access rights, IIS application pools, a Windows service when its executable is present, and an
 * ACESSO.ini credentials file. Setup is the entry point: it stores the options, optionally
 * installs prerequisites once, and then, for each selected environment, sets _ambiente and runs
 * the steps in a fixed order. Every private step reads and changes the shared _ambiente, so later
 * steps rely on values that earlier ones filled in, such as directory paths gathered by
 * ConfigurarProdutos and the user name chosen in CriarUsuario.
 */
using System.Diagnostics;
using System.Management.Automation;
using IXTEREN.Lib.Gmud.Interfaces;
using IXTEREN.Lib.Gmud.Managers;
using IXTEREN.Lib.Gmud.Models;
using JD;
using JD.Clientes;
using JD.Util;
using JD.Util.Helpers;
using JD.Util.Tipos;
using Microsoft.Extensions.Logging;

namespace IXTEREN.Lib.Gmud.Services;

/// <summary>
/// Dependencies arrive through the primary constructor. Each one is checked when its field is
/// initialized, so a missing dependency fails construction with ArgumentNullException instead of
/// failing later in the middle of a setup run.
/// </summary>
public class ConfigService(
    AppSettings appSettings,
    UserManager userManager,
    DirectoryManager directoryManager,
    IisManager iisManager,
    WindowsServiceManager windowsServiceManager,
    DownloadManager downloadManager,
    PowerShellManager powerShellManager,
    IUserInputService userInputService,
    IDoctorService doctorService,
    ILogger<ConfigService> logger
) : IConfigService
{
    /// <summary>
    /// Not readonly, unlike the other dependencies. The environment list inside it is also changed
    /// during Setup, because SetAmbienteAtual marks the current entry.
    /// </summary>
    private AppSettings _appSettings = appSettings
        ?? throw new ArgumentNullException(nameof(appSettings));

    private readonly AppSettingsConfigInfo _appSettingsConfigInfo = new();

    private readonly IUserInputService _userInputService = userInputService
        ?? throw new ArgumentNullException(nameof(userInputService));

    private readonly IDoctorService _doctorService = doctorService
        ?? throw new ArgumentNullException(nameof(doctorService));

    private readonly ILogger<ConfigService> _logger = logger
        ?? throw new ArgumentNullException(nameof(logger));

    private readonly UserManager _userManager = userManager
        ?? throw new ArgumentNullException(nameof(userManager));

    private readonly DirectoryManager _directoryManager = directoryManager
        ?? throw new ArgumentNullException(nameof(directoryManager));

    private readonly IisManager _iisManager = iisManager
        ?? throw new ArgumentNullException(nameof(iisManager));

    private readonly WindowsServiceManager _windowsServiceManager = windowsServiceManager
        ?? throw new ArgumentNullException(nameof(windowsServiceManager));

    private readonly DownloadManager _downloadManager = downloadManager
        ?? throw new ArgumentNullException(nameof(downloadManager));

    private readonly PowerShellManager _powerShellManager = powerShellManager
        ?? throw new ArgumentNullException(nameof(powerShellManager));

    /// <summary>
    /// Holds a default instance until Setup replaces it, so the CriarPool and InstalarPreRequisitos
    /// checks always have an object to read.
    /// </summary>
    private IConfigOptions _configOptions = new ConfigOptions();
    /// <summary>
    /// Null until Setup selects an environment. Every private step dereferences it with the
    /// null-forgiving operator, so those steps are only meaningful after Setup has assigned it.
    /// </summary>
    private Ambiente? _ambiente;

    public void Setup(IConfigOptions configOptions)
    {
        // With no environments defined, Setup returns before storing the options and before
        // installing prerequisites, so a run with nothing to configure has no side effects beyond
        // the log.
        if (_appSettings.Ambientes == null || _appSettings.Ambientes.Count == 0)
        {
            _logger.LogError("Impossível de configurar ambientes se não houver ambiente definido no appSettings.json ou variaveis de ambiente.");
            return;
        }

        _configOptions = configOptions;

        // Runs once, before the loop, even if the name filter later matches no environment.
        InstalarPreRequisitos();

        foreach (var ambiente in _appSettings.Ambientes)
        {
            // A blank Ambiente option configures every environment. Otherwise only names equal to
            // the option are kept, using ordinal, case-sensitive string comparison. For example,
            // option "HML" skips "Prod" and also "hml", and two entries both named "HML" would
            // each be configured.
            if (!string.IsNullOrWhiteSpace(_configOptions.Ambiente) && ambiente.Nome != _configOptions.Ambiente)
            {
                _logger.LogInformation("Pulando configuração do ambiente {Nome}", ambiente.Nome);
                continue;
            }

            _ambiente = ambiente;
            // The current environment is marked before any step runs, so collaborators that read the
            // current environment from the settings see the one being configured.
            _appSettings.Ambientes.SetAmbienteAtual(ambiente.Nome);

            _logger.LogInformation("Cliente: {Cliente}", Sigla.Cliente);
            _logger.LogInformation("Inicio configuração ambiente {Nome}", _ambiente.Nome!);
            // The step order matters. ConfigurarProdutos fills the directory paths that
            // CriarDiretorios and CriarUDLs read, and CriarUsuario sets UsuarioAplicacoes before
            // CriarServicos passes it to the service. If CriarUsuario throws, the remaining steps
            // and environments are not run.
            SetarPermissaoNetFramework();
            ConfigurarProdutos();
            CriarUsuario();
            CriarDiretorios();
            CriarIISPools();
            CriarServicos();
            CriarUDLs();
        }
    }

    /// <summary>
    /// Runs after CriarDiretorios, so an ACESSO.ini already written there by GerarIni makes
    /// CriarAcessoINI return early. It only does the writing when GerarIni skipped, for example
    /// because the UDL folder already existed.
    /// </summary>
    private void CriarUDLs()
    {
        CriarAcessoINI();
    }

    private void CriarAcessoINI()
    {
        // DiretorioUDLs is guaranteed non-blank here only because ConfigurarProdutos prompts for
        // it when it is empty.
        var caminhoAcessoIni = Path.Combine(_ambiente!.DiretorioUDLs!, "ACESSO.ini");
        if (File.Exists(caminhoAcessoIni))
        {
            _logger.LogInformation("Arquivo ACESSO.ini já existe.");
            return;
        }

        if (string.IsNullOrEmpty(_ambiente.UsuarioDB))
        {
            // Whatever the user types is stored on the environment, so later steps in the same run
            // reuse the same database user name.
            _ambiente.UsuarioDB = _userInputService.GetRequiredInput($"Informe o nome do usuário (exemplo userdb_{Sigla.Cliente}: ");
        }

        // Unlike GerarIni, the password is not typed here; it comes from the user manager as a
        // secret and is turned into plain text only to be passed to the cipher.
        var secretDb = _userManager.GetDBUserSecret();

        var arqAcesso = new StreamWriter(caminhoAcessoIni);
        // Both values pass through the object the factory returns for the name "3DES". The file
        // gets an [ACESSO] section followed by USERNAME and PASSWORD lines.
        var criptografia = FactoryUtil.CreateCriptografia("3DES");
        arqAcesso.WriteLine("[ACESSO]");
        arqAcesso.WriteLine("USERNAME=" + criptografia.Criptografar(_ambiente.UsuarioDB));
        arqAcesso.WriteLine("PASSWORD=" + criptografia.Criptografar(secretDb.ToPlainString()));
        arqAcesso.Close();
    }


    /// <summary>
    /// Builds a three-line OLE DB data link file that holds the user name, catalog and data source.
    /// No password is written, and an existing file at the path is left as it is.
    /// </summary>
    private void CriarUDL(string path, string db)
    {
        if (File.Exists(path))
        {
            _logger.LogInformation("UDL já existe.");
            return;
        }

        var content = new System.Text.StringBuilder();
        content.AppendLine("[oledb]");
        content.AppendLine("; Everything after this line is an OLE DB initstring");
        content.AppendLine($"Provider=SQLOLEDB.1;Persist Security Info=False;User ID={_ambiente!.UsuarioDB};Initial Catalog={db};Data Source={_ambiente.DBSource}");

        // The second argument, false, means a new file overwrites rather than appends, although
        // the existence check above already returns for existing files.
        using var w = new StreamWriter(path, false, System.Text.Encoding.UTF8);
        w.Write(content.ToString());
    }

    /// <summary>
    /// Requires _ambiente to have been set by Setup. Each check asks for a path only when the
    /// product is present and the configured value is blank, so values from the settings are never
    /// overwritten. Acesso directories are asked for only when UsarNovoAcesso is set, while Front
    /// and Back directories depend only on the product.
    /// </summary>
    public void ConfigurarProdutos()
    {
        _logger.LogInformation("Inicio configuração produtos");
        if (_ambiente!.UsarNovoAcesso && _ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_Cartao) && string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppAcessoCartao))
        {
            _ambiente.DiretorioWebAppAcessoCartao = _userInputService.GetValidPath("Informe o diretório do WebAppAcessoCartao: ");
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_Cartao_Back) && string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppBackCartao))
        {
            _ambiente.DiretorioWebAppBackCartao = _userInputService.GetValidPath("Informe o diretório do WebAppBackCartao: ");
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_Cartao) && string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppFrontCartao))
        {
            _ambiente.DiretorioWebAppFrontCartao = _userInputService.GetValidPath("Informe o diretório do WebAppFrontCartao: ");
        }

        if (_ambiente.UsarNovoAcesso && _ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_Consig) && string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppAcessoConsig))
        {
            _ambiente.DiretorioWebAppAcessoConsig = _userInputService.GetValidPath("Informe o diretório do WebAppAcessoConsig: ");
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_Consig_Back) && string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppBackConsig))
        {
            _ambiente.DiretorioWebAppBackConsig = _userInputService.GetValidPath("Informe o diretório do WebAppBackConsig: ");
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_Consig) && string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppFrontConsig))
        {
            _ambiente.DiretorioWebAppFrontConsig = _userInputService.GetValidPath("Informe o diretório do WebAppFrontConsig: ");
        }

        if (_ambiente.UsarNovoAcesso && _ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_FGTS) && string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppAcessoFGTS))
        {
            _ambiente.DiretorioWebAppAcessoFGTS = _userInputService.GetValidPath("Informe o diretório do WebAppAcessoFGTS: ");
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_FGTS_Back) && string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppBackFGTS))
        {
            _ambiente.DiretorioWebAppBackFGTS = _userInputService.GetValidPath("Informe o diretório do WebAppBackFGTS: ");
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_FGTS) && string.IsNullOrWhiteSpace(_ambiente.DiretorioWebAppFrontFGTS))
        {
            _ambiente.DiretorioWebAppFrontFGTS = _userInputService.GetValidPath("Informe o diretório do WebAppFrontFGTS: ");
        }

        // These four directories are asked for regardless of products, because later steps build
        // file paths from BPOServicos and UDLs without checking them for null.
        if (string.IsNullOrWhiteSpace(_ambiente.DiretorioBPOServicos))
        {
            _ambiente.DiretorioBPOServicos = _userInputService.GetValidPath("Informe o diretório da BPOServicos: ");
        }

        if (string.IsNullOrWhiteSpace(_ambiente.DiretorioUDLs))
        {
            _ambiente.DiretorioUDLs = _userInputService.GetValidPath("Informe o diretório das UDLs: ");
        }

        if (string.IsNullOrWhiteSpace(_ambiente.DiretorioJDSQL))
        {
            _ambiente.DiretorioJDSQL = _userInputService.GetValidPath("Informe o diretório da JD.SQL: ");
        }

        if (string.IsNullOrWhiteSpace(_ambiente.DiretorioGMUD))
        {
            _ambiente.DiretorioGMUD = _userInputService.GetValidPath("Informe o diretório para GMUDs: ");
        }
    }

    /// <summary>
    /// novaTentativa marks a retry after a password mismatch and only suppresses the opening recommendation. A
    /// retry reuses the user name already set, so only the password is asked again, with no limit
    /// on attempts.
    /// </summary>
    private void CriarUsuario(bool novaTentativa = false)
    {
        if (!novaTentativa)
        {
            _logger.LogInformation("É recomendável a criação de um usuário comum para executar os aplicativos LANLALOR.");
        }

        // The user name from the settings wins. The prompt below appears only when it is blank,
        // and the name entered is kept on the environment for the retry path and for
        // CriarServicos.
        if (!string.IsNullOrWhiteSpace(_ambiente!.UsuarioAplicacoes))
        {
            _logger.LogInformation("Encontrado usuário nas configurações '{0}'.", _ambiente.UsuarioAplicacoes);
        }
        else
        {
            _logger.LogInformation("Necessário informar o nome do usuario das aplicações, caso o mesmo não exista o utilitário poderá cria-lo para você.");
            _ambiente.UsuarioAplicacoes = _userInputService.GetRequiredInput($"Informe o nome do usuário (exemplo userbks_app_{Sigla.Cliente}: ");
        }

        // When the account already exists, no password is asked for here; the log line says it
        // will be requested later if pools or directory rights need it.
        if (_userManager.DoesUserExist(_ambiente.UsuarioAplicacoes))
        {
            _logger.LogInformation("Usuário '{0}' já criado. A senha será solicitada caso seja necessário realizar a criação de pool ou dar direito de acesso a diretórios.", _ambiente.UsuarioAplicacoes);
            return;
        }

        _logger.LogInformation("Esse instalador iria agora realizar a criação de um usuário com o seguinte nome {0}", _ambiente.UsuarioAplicacoes);
        var password1 = _userInputService.GetMaskedInput("Nova senha para usuário: ", true, '*');
        var password2 = _userInputService.GetMaskedInput("Repita a mesma senha: ", true, '*');

        // The two entries are compared as plain strings before one is converted to a SecureString
        // for the user manager.
        if (password1 != password2)
        {
            _logger.LogError("Senhas não correspondem.");
            CriarUsuario(true);
            return;
        }

        try
        {
            _userManager.CreateUser(_ambiente.UsuarioAplicacoes, password1.ToSecureString());
        }
        catch (Exception e)
        {
            // The failure is logged and rethrown, which ends Setup for this and any remaining
            // environments.
            _logger.LogError(e, "Erro ao criar usuario: {0}", e.Message);
            throw;
        }
    }

    /// <summary>
    /// Each product directory is created only when its product or integration is present. Menu,
    /// BPOServicos, UDLs, JD.SQL, GED, processing files and the three GMUD directories are
    /// attempted always, and CriaDiretorio silently skips any of these left blank.
    /// </summary>
    private void CriarDiretorios()
    {
        if (_ambiente!.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_Cartao))
        {
            CriaDiretorio(_ambiente.DiretorioWebAppAcessoCartao);
            CriaDiretorio(_ambiente.DiretorioWebAppFrontCartao);
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_Cartao_Back))
        {
            CriaDiretorio(_ambiente.DiretorioWebAppBackCartao);
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_Consig))
        {
            CriaDiretorio(_ambiente.DiretorioWebAppAcessoConsig);
            CriaDiretorio(_ambiente.DiretorioWebAppFrontConsig);
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_Consig_Back))
        {
            CriaDiretorio(_ambiente.DiretorioWebAppBackConsig);
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_FGTS))
        {
            CriaDiretorio(_ambiente.DiretorioWebAppAcessoFGTS);
            CriaDiretorio(_ambiente.DiretorioWebAppFrontFGTS);
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_FGTS_Back))
        {
            CriaDiretorio(_ambiente.DiretorioWebAppBackFGTS);
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_WebApp_Comissoes))
        {
            CriaDiretorio(_ambiente.DiretorioWebAppComissoes);
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_WebApp_Contabil))
        {
            CriaDiretorio(_ambiente.DiretorioWebAppContabil);
        }

        if (_ambiente.SiglaCliente.PossuiIntegracao(IntegracaoAPI.QITech))
        {
            CriaDiretorio(_ambiente.DiretorioWebApiQiTech);
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_WebApional))
        {
            CriaDiretorio(_ambiente.DiretorioWebApiRela);
        }

        CriaDiretorio(_ambiente.DiretorioWebAppMenu);
        CriaDiretorio(_ambiente.DiretorioBPOServicos);

        // GerarIni runs only when the UDL folder was created in this call. An existing folder
        // returns false, so its ACESSO.ini is left for CriarAcessoINI to check instead.
        if (CriaDiretorio(_ambiente.DiretorioUDLs))
        {
            GerarIni(_ambiente.DiretorioUDLs!);
        }

        CriaDiretorio(_ambiente.DiretorioJDSQL);
        CriaDiretorio(_ambiente.DiretorioGED);
        CriaDiretorio(_ambiente.DiretorioArquivosProcessamento);
        CriaDiretorio(_ambiente.DiretorioGMUD);
        CriaDiretorio(_ambiente.DiretorioGMUD_Entregas);
        CriaDiretorio(_ambiente.DiretorioGMUD_Backup);
    }
    /// <summary>
    /// Writes ACESSO.ini using a user name and password typed at the console. If the file exists it
    /// returns before prompting. A null directory combines to a bare "ACESSO.ini" path relative to
    /// the working directory.
    /// </summary>
    private void GerarIni(string? diretorioUDLs)
    {
        string caminho = Path.Combine(diretorioUDLs ?? string.Empty, "ACESSO.ini");
        if (File.Exists(caminho))
        {
            _logger.LogDebug("Já possui arquivo ACESSO.ini, pulando etapa ...");
            return;
        }

        if (string.IsNullOrWhiteSpace(_ambiente!.UsuarioDB))
            _ambiente.UsuarioDB = _userInputService.GetInput("Informar usuario db: ");

        // The password is requested even when the user name was left blank. The blank case is
        // checked only afterwards, and then nothing is written.
        var db_pwd = _userInputService.GetMaskedInput("Informar senha usuario db: ", true, '*');

        if (string.IsNullOrWhiteSpace(_ambiente.UsuarioDB))
        {
            _logger.LogWarning("Usuario DB não informado, pulando etapa ...");
            return;
        }

        // Any failure while writing is logged and swallowed, so Setup carries on, and
        // CriarAcessoINI gets a second chance when the file is still missing.
        try
        {
            StreamWriter arqAcesso = new StreamWriter(caminho);
            var criptografia = FactoryUtil.CreateCriptografia("3DES");
            arqAcesso.WriteLine("[ACESSO]");
            arqAcesso.WriteLine("USERNAME=" + criptografia.Criptografar(_ambiente.UsuarioDB));
            arqAcesso.WriteLine("PASSWORD=" + criptografia.Criptografar(db_pwd));
            arqAcesso.Close();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Erro durante criação do arquivo ACESSO.ini");
            return;
        }

        _logger.LogInformation("Arquivo ACESSO.ini criado com sucesso");
    }

    /// <summary>
    /// Returns true only when the directory did not exist, was created, and then had access rights
    /// added. A blank path, an existing directory or a failed creation all return false, which is
    /// how CriarDiretorios knows whether to generate the ini file.
    /// </summary>
    private bool CriaDiretorio(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return false;

        if (Directory.Exists(path))
        {
            _logger.LogInformation("Diretório '{0}' já existe.", path);
            return false;
        }

        // CreateDirectory itself throws on invalid paths or denied access; this check covers only
        // the case where it returns without the directory existing.
        if (!Directory.CreateDirectory(path).Exists)
        {
            _logger.LogError("Impossível de criar diretório '{0}'. Verifique se o usuário possui acesso ao diretório.", path);
            return false;
        }

        // Rights are added only to directories created in this run, so existing directories keep
        // whatever permissions they already have.
        _directoryManager.AddDirectorySecurity(path);

        return true;
    }

    private void CriarIISPools()
    {
        // Pool creation is opt-in through the options, unlike directories and the service, which
        // are always attempted.
        if (!_configOptions.CriarPool)
        {
            _logger.LogInformation("Pulando etapa de criação de pools");
            return;
        }
        _logger.LogInformation("Realizando criação de pools");

        // The second argument, true, is passed only for the Acesso pools and the QiTech pool.
        // Acesso pools are created only with UsarNovoAcesso, and Consig alone also gets a Web API
        // pool.
        if (_ambiente!.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_Cartao))
        {
            if (_ambiente.UsarNovoAcesso)
            {
                _iisManager.CreatePool(_ambiente.PoolWebAppAcessoCartao, true);
            }

            _iisManager.CreatePool(_ambiente.PoolWebAppFrontCartao);
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_Cartao_Back))
        {
            _iisManager.CreatePool(_ambiente.PoolWebAppBackCartao);
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_Consig))
        {
            if (_ambiente.UsarNovoAcesso)
            {
                _iisManager.CreatePool(_ambiente.PoolWebAppAcessoConsig, true);
            }

            _iisManager.CreatePool(_ambiente.PoolWebAppFrontConsig);
            _iisManager.CreatePool(_ambiente.PoolWebApiConsig);
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_Consig_Back))
        {
            _iisManager.CreatePool(_ambiente.PoolWebAppBackConsig);
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_FGTS))
        {
            if (_ambiente.UsarNovoAcesso)
            {
                _iisManager.CreatePool(_ambiente.PoolWebAppAcessoFGTS, true);
            }

            _iisManager.CreatePool(_ambiente.PoolWebAppFrontFGTS);
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_FGTS_Back))
        {
            _iisManager.CreatePool(_ambiente.PoolWebAppBackFGTS);
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_WebApp_Comissoes))
        {
            _iisManager.CreatePool(_ambiente.PoolWebAppComissoes);
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_WebApp_Contabil))
        {
            _iisManager.CreatePool(_ambiente.PoolWebAppContabil);
        }

        if (_ambiente.SiglaCliente.PossuiProduto(ProdutoIXTEREN.IXTEREN_WebApional))
        {
            _iisManager.CreatePool(_ambiente.PoolWebApiRela);
        }

        if (_ambiente.SiglaCliente.PossuiIntegracao(IntegracaoAPI.QITech))
        {
            _iisManager.CreatePool(_ambiente.PoolWebApiQiTech, true);
        }

        // The menu pool depends on its name being filled in, not on a product, so a blank name
        // skips it.
        if (!string.IsNullOrWhiteSpace(_ambiente.PoolWebAppMenu))
        {
            _iisManager.CreatePool(_ambiente.PoolWebAppMenu);
        }
    }

    private void CriarServicos()
    {
        // The service is registered only if the executable is already in the BPOServicos
        // directory. Otherwise a warning is logged and the step is skipped without failing Setup.
        string binPath = Path.Combine(_ambiente!.DiretorioBPOServicos!, "BPO.Servicos.exe");
        if (!File.Exists(binPath))
        {
            _logger.LogWarning("Executável BPO.Servicos não encontrado no diretório '{0}'", _ambiente.DiretorioBPOServicos);
            return;
        }

        // Runs as UsarnoAplicacoes is not used here: it runs as the UsuarioAplicacoes account
        // chosen in CriarUsuario, with the secret taken from the user manager. The display name is
        // the system name from SiglaCliente followed by a fixed suffix.
        _windowsServiceManager.CreateService(_ambiente.NomeServicoBPOServicos!, _ambiente.SiglaCliente.GetNomeSistema() + " - Serviços LanlaLor", "Executa serviços lançados pelos aplicativos IXTEREN", binPath, _ambiente.UsuarioAplicacoes, _userManager.GetApplicationUserSecret());
    }

    private void InstalarPreRequisitos()
    {
        if (_configOptions.InstalarPreRequisitos)
        {
            // A missing runtime only logs a warning. IIS is still installed and restarted either
            // way.
            if (!IsDotNetInstalled())
            {
                _logger.LogWarning("Necessário instalar dotnet hosting bundle");
            }

            _iisManager.Install();
            _iisManager.Restart();
        }
    }

    private void SetarPermissaoNetFramework()
    {
        // A failure here is logged and not rethrown, so the remaining steps still run.
        try
        {
            _directoryManager.AddDirectorySecurity(@"C:\Windows\Microsoft.NET\Framework64\v4.0.30319\Temporary ASP.NET Files");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Impossivel de definir permissão no diretório do .NET Framework");
        }
    }

    /// <summary>
    /// Runs "dotnet --list-runtimes" through PowerShell and returns true only when some output
    /// line, lowercased, starts with "microsoft.aspnetcore.app 8.". For example,
    /// "Microsoft.AspNetCore.App 8.0.4 [...]" matches, while "Microsoft.AspNetCore.App 9.0.0" and
    /// "Microsoft.NETCore.App 8.0.4" do not.
    /// </summary>
    private bool IsDotNetInstalled()
    {
        List<PSObject> result;
        try
        {
            result = _powerShellManager.ExecuteScript("dotnet --list-runtimes", out var hasError, "Lista runtimes .NET");
            // A script error, or an exception when running it, counts as not installed, so a host
            // without the dotnet command also gets the warning.
            if (hasError)
            {
                return false;
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Erro ao consultar runtimes .NET: {Message}", e.Message);
            return false;
        }

        _logger.LogInformation("Lista de runtimes dotnet instaladas: ");

        // Every runtime is logged until the first match, and the method returns as soon as it
        // finds one, so runtimes listed after the match are not logged.
        foreach (var psObj in result)
        {
            _logger.LogInformation("Runtime: {Runtime}", psObj);

            if (psObj.ToString().ToLower().StartsWith("microsoft.aspnetcore.app 8."))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Runs the installer with "/quiet" and no shell, waits for it to finish, and treats any
    /// non-zero exit code as a failure. Standard error is read only in that failure case, after the
    /// process has exited.
    /// </summary>
    private void InstallIISHostingBundle(string installerPath)
    {
        if (!File.Exists(installerPath))
        {
            _logger.LogError("Installer not found at path: " + installerPath);
            return;
        }

        try
        {
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = installerPath,
                Arguments = "/quiet",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            using Process? process = Process.Start(startInfo);

            // Process.Start can return null when no new process is started, so that case is logged
            // and the method returns instead of waiting on a null process.
            if (process == null)
            {
                _logger.LogWarning("Couldn't start installer process");
                return;
            }

            process.WaitForExit();

            if (process.ExitCode != 0)
            {
                string error = process.StandardError.ReadToEnd();
                _logger.LogError($"Failed to install IIS hosting bundle. Exit code: {process.ExitCode}. Error: {error}");
            }
            else
            {
                _logger.LogInformation("IIS hosting bundle installed successfully.");
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Erro ao instalar IIS .NET Core hosting bundle");
        }
    }
}
