/*
 * Gets a product package onto disk from a URL, a local ZIP or an existing directory, then copies
 * it over the product's configured install directory. The three validation entry points each parse
 * the name through PathValidator and map the solution name to a ProdutoIXTEREN with
 * GetProductType. The two archive paths also extract into the delivery folder and check the
 * expected nested subfolder and the DLL's ProductName and ProductVersion, unless a download is
 * skipped. Install stops the IIS pool or BPO service, can zip a backup of the target, copies with
 * robocopy, restarts what it stopped and then runs JD.SQL procedure creation. Options passed to
 * SetInstallOptions are shared state read by Install and, when several back offices exist, by
 * GetProductType, so they must be set before those calls.
 */
using IXTEREN.Lib.Gmud.Helpers;
using IXTEREN.Lib.Gmud.Models;
using IXTEREN.Lib.Gmud.Validators;
using JD;
using JD.Clientes;
using JD.Util.Tipos;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace IXTEREN.Lib.Gmud.Managers
{
    public class PackageManager
    {
        private readonly AppSettings _appSettings;
        private readonly ILogger<PackageManager> _logger;
        private readonly DownloadManager _downloadManager;
        private readonly IisManager _iisManager;
        private readonly PowerShellManager _powershellManager;
        /// <summary>
        /// The only field not set by the constructor. It stays null until SetInstallOptions runs,
        /// and both Install and the multi-back-office branch of GetProductType dereference it.
        /// </summary>
        private IGmudOptions _installOptions;

        /// <summary>
        /// Each dependency is required. A null argument throws ArgumentNullException immediately
        /// instead of failing partway through an install.
        /// </summary>
        public PackageManager(ILogger<PackageManager> logger, AppSettings appSettings, DownloadManager downloadManager, IisManager iisManager, PowerShellManager powerShellManager)
        {
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _downloadManager = downloadManager ?? throw new ArgumentNullException(nameof(downloadManager));
            _iisManager = iisManager ?? throw new ArgumentNullException(nameof(iisManager));
            _powershellManager = powerShellManager ?? throw new ArgumentNullException(nameof(powerShellManager));
        }

        /// <summary>
        /// Valida a URL informada e realiza o download do arquivo caso seja válida. O arquivo é salvo no diretório de entregas configurado
        /// e descompactado. Caso o arquivo já exista, é possível optar por sobrescrever ou não o download.
        /// Retorna o caminho completo do diretório onde o arquivo foi descompactado.
        /// </summary>
        /// <example>
        /// Exemplo de URL válida: http://127.0.0.1/webapp-cartao-v1.1.1.0-rc.zip
        /// </example>
        /// <param name="url">URL do pacote. O pacote precisa estar no padrão webapp-cartao-v1.1.1.0-rc.zip</param>
        /// <param name="overwrite">Opcional - Se false não baixara o arquivo caso ele ja exista na pasta de entrega.</param>
        /// <returns>Retorna uma tupla com o caminho do pacote e o produto IXTEREN</returns>
        /// <exception cref="InvalidDataException">URL é inválida.</exception>
        /// <exception cref="InvalidDataException">ZIP descompactado não possui subdiretório na estrutura esperada.</exception>
        /// <exception cref="InvalidDataException">Pacote descompactado é inválido.</exception>
        /// <exception cref="NotImplementedException">Produto não implementado.</exception>
        public async Task<(string packagePath, ProdutoIXTEREN? produto)> ValidateURLAndDownloadPackage(string url, bool? overwrite = true)
        {
            // PathValidator splits the URL into client, solution, version and branch. Any URL it
            // rejects is logged and becomes an InvalidDataException before anything touches disk.
            if (!PathValidator.ValidateUrl(url, out string client, out string solutionName, out string version, out string branch))
            {
                _logger.LogError("URL é inválida {Url}.", url);
                throw new InvalidDataException($"URL é inválida {url}.");
            }

            // May be null for an unknown solution name. That null is not rejected here; it later
            // makes ValidateProductPackage throw NotImplementedException.
            var produtoIXTEREN = GetProductType(solutionName);

            var packageName = $"{solutionName}-{client}-v{version}-{branch}";

            var zipFileName = $"{solutionName}-{version}-{branch}.zip";
            var zipFilePath = Path.Combine(_appSettings.AmbienteAtual.DiretorioGMUD_Entregas, zipFileName);

            var extractPath = Path.Combine(_appSettings.AmbienteAtual.DiretorioGMUD_Entregas, $"{solutionName}-{version}-{branch}");
            var extractedSubFolderName = Path.Combine(extractPath, packageName);

            // Created on demand so the download has a folder to write into.
            if (!Directory.Exists(_appSettings.AmbienteAtual.DiretorioGMUD_Entregas))
            {
                Directory.CreateDirectory(_appSettings.AmbienteAtual.DiretorioGMUD_Entregas);
            }

            // Skips only when the ZIP exists and overwrite is explicitly false; null or true
            // downloads again. The early return hands back the expected subfolder path without
            // extracting, without checking that it exists and without validating the DLL.
            if (File.Exists(zipFilePath) && overwrite.HasValue && !overwrite.Value)
            {
                _logger.LogInformation("Arquivo já baixado. Pulando download e extração");
                return (extractedSubFolderName, produtoIXTEREN);
            }

            try
            {
                // Failures are logged with the URL and rethrown unchanged, so nothing is extracted
                // after a failed download.
                await _downloadManager.DownloadFileAsync(url, zipFilePath);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erro durante download do arquivo '{Url}' : {Message}", url, ex.Message);
                throw;
            }

            _logger.LogInformation("Inicio extração do arquivo");
            _logger.LogDebug("ZipFilePath: {ZipFilePath} - ExtractPath: {ExtractPath}", zipFilePath, extractPath);
            // overwriteFiles is true, so archive entries replace files from an earlier extraction
            // of the same package. Files not present in the archive are left in place.
            ZipFile.ExtractToDirectory(zipFilePath, extractPath, true);
            _logger.LogInformation("Fim extração do arquivo");


            // Verificar se a pasta extraída possui o caminho esperado
            if (!Directory.Exists(extractedSubFolderName))
            {
                // The ZIP must wrap its content in a folder named after the package, client
                // included. A flat archive, or one built for another client, fails here.
                _logger.LogDebug("ExtractedSubFolderName: {ExtractedSubFolderName}", extractedSubFolderName);
                throw new InvalidDataException("ZIP descompactado não possui subdiretório na estrutura esperada.");
            }

            // Compares the product DLL's name and version with the version parsed from the URL, so
            // an archive whose name and binaries disagree is rejected.
            if (!ValidateProductPackage(produtoIXTEREN, extractedSubFolderName, version))
            {
                throw new InvalidDataException("Pacote descompactado é inválido.");
            }

            return (extractedSubFolderName, produtoIXTEREN);
        }


        /// <summary>
        /// Valida o diretório informado. O diretório deve estar no padrão "NomeSolucao-v1.1.1.0-rc" e conter os arquivos do produto.
        /// </summary>
        /// <param name="path">Diretório a ser validado.</param>
        /// <exception cref="InvalidDataException">Diretório inválido.</exception>
        public (string path, ProdutoIXTEREN? produto) ValidateDirectory(string path)
        {
            _logger.LogDebug("Path: {Path}", path);

            var packageName = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar));

            // A rejected name throws InvalidDataException, whereas Install returns false for the
            // same check.
            if (!PathValidator.ValidateDirectory(packageName, out string client, out string solutionName, out string version, out string branch))
            {
                _logger.LogError("Diretório inválido {Path}.", path);
                throw new InvalidDataException($"Diretório inválido {path}.");
            }

            // Null for an unknown solution. Unlike the archive paths, nothing here checks the
            // product or its DLL, so the caller receives the null as is.
            ProdutoIXTEREN? produto = GetProductType(solutionName);

            _logger.LogDebug("Dir: {LastDir} | ClientName: {ClientName} | SolutionName: {SolutionName} | Version: {Version} | Branch: {Branch} | Produto: {Produto}", packageName, client, solutionName, version, branch, produto?.ToString());

            return (path, produto);
        }


        /// <summary>
        /// Maps a solution name to ProdutoIXTEREN and returns null for an empty or unknown name.
        /// For back-office products, it then replaces the parsed value with the back office that
        /// Sigla.HasProduct reports.
        /// </summary>
        private ProdutoIXTEREN? GetProductType(string solutionName)
        {
            _logger.LogDebug("Solution name: {SolutionName}", solutionName);

            if (string.IsNullOrEmpty(solutionName))
            {
                return null;
            }

            ProdutoIXTEREN? produto;
            try
            {
                // Any exception from the lookup lands in the catch, which either applies the
                // fallback below or returns null.
                produto = solutionName.GetEnumValueFromDefaultValue<ProdutoIXTEREN>();
            }
            catch (Exception ex)
            {
                // Special case that ignores casing: BPO.Servicos in any casing maps to BPOServico
                // even though the enum lookup failed.
                if (solutionName.ToUpper() == "BPO.SERVICOS")
                {
                    produto = ProdutoIXTEREN.BPOServico;
                }
                else
                {
                    _logger.LogDebug(ex, "Produto inválido : {ex}", ex.Message);
                    return null;
                }
            }

            // Alguns IXTEREN só possuem 1 BKO instalado, vamos validar esses IXTEREN antes de seguir.
            // Se tiver mais de 1 BKO do mesmo tipo, necesito informar em options o BKO(EProdutoIXTEREN) que deseja fazer a instalação.
            if (produto == ProdutoIXTEREN.BackOfficeCartao || produto == ProdutoIXTEREN.BackOfficeConsignado || produto == ProdutoIXTEREN.BackOfficeFGTS)
            {
                // i counts how many of the three back offices Sigla.HasProduct reports. With
                // exactly one, produto becomes that one whatever the package named; for example, a
                // BackOfficeCartao package with only BackOfficeConsignado present yields
                // BackOfficeConsignado. With none, the parsed value is kept.
                int i = 0;
                if (Sigla.HasProduct(ProdutoIXTEREN.BackOfficeFGTS))
                {
                    produto = ProdutoIXTEREN.BackOfficeFGTS;
                    i++;
                }

                if (Sigla.HasProduct(ProdutoIXTEREN.BackOfficeConsignado))
                {
                    produto = ProdutoIXTEREN.BackOfficeConsignado;
                    i++;
                }

                if (Sigla.HasProduct(ProdutoIXTEREN.BackOfficeCartao))
                {
                    produto = ProdutoIXTEREN.BackOfficeCartao;
                    i++;
                }

                if (i != 1)
                {
                    if (i > 0)
                    {
                        // Reached with i of 2 or 3, so the choice comes from
                        // _installOptions.EProdutoIXTEREN, and SetInstallOptions must have run
                        // before validation. A choice that is not one of the three back offices
                        // throws InvalidDataException.
                        produto = _installOptions.EProdutoIXTEREN;

                        if (produto == ProdutoIXTEREN.BackOfficeCartao || produto == ProdutoIXTEREN.BackOfficeConsignado || produto == ProdutoIXTEREN.BackOfficeFGTS)
                        {
                            return produto;
                        }

                        throw new InvalidDataException("Necessário definir o tipo de produto quando instalando backoffice para clientes com múltiplos backoffices.");
                    }
                }
            }

            return produto;
        }



        /// <summary>
        /// Valida o arquivo ZIP informado e extrai seu conteúdo. O arquivo deve estar no padrão "NomeSolucao-v1.1.1.0-rc.zip" e conter os arquivos do produto.
        /// </summary>
        /// <param name="path">Arquivo a ser validado.</param>
        /// <exception cref="InvalidDataException">Arquivo inválido.</exception>
        /// <exception cref="InvalidDataException">ZIP descompactado não possui subdiretório na estrutura esperada.</exception>
        /// <exception cref="InvalidDataException">Pacote descompactado inválido.</exception>
        public (string path, ProdutoIXTEREN? produto) ValidateZipFileAndExtractPackage(string path)
        {
            // ValidateFile yields no client, so the expected subfolder uses SiglaCliente from the
            // current environment. An archive built for another client fails the subfolder check
            // below.
            if (!PathValidator.ValidateFile(path, out string solutionName, out string version, out string branch))
            {
                _logger.LogError("Arquivo inválido {Arquivo}.", path);
                throw new InvalidDataException($"Arquivo inválido {path}.");
            }

            var produtoIXTEREN = GetProductType(solutionName);

            var packageName = $"{solutionName}-{_appSettings.AmbienteAtual.SiglaCliente}-v{version}-{branch}";

            // Extracts into DiretorioGMUD_Entregas rather than beside the source ZIP, using the
            // same folder layout as the download path. ExtractToDirectory creates the folder if
            // needed and overwrites existing entries.
            var extractPath = Path.Combine(_appSettings.AmbienteAtual.DiretorioGMUD_Entregas, $"{solutionName}-{version}-{branch}");
            var extractedSubFolderName = Path.Combine(extractPath, packageName);

            _logger.LogDebug("ZipFilePath: {ZipFilePath} - ExtractPath: {ExtractPath}", path, extractPath);
            ZipFile.ExtractToDirectory(path, extractPath, true);
            _logger.LogInformation("Fim extração do arquivo");


            // Verificar se a pasta extraída possui o caminho esperado
            if (!Directory.Exists(extractedSubFolderName))
            {
                _logger.LogDebug("ExtractedSubFolderName: {ExtractedSubFolderName}", extractedSubFolderName);
                throw new InvalidDataException("ZIP descompactado não possui subdiretório na estrutura esperada.");
            }

            // As on the download path, a null product from GetProductType surfaces here as
            // NotImplementedException.
            if (!ValidateProductPackage(produtoIXTEREN, extractedSubFolderName, version))
            {
                throw new InvalidDataException("Pacote descompactado inválido.");
            }

            return (extractedSubFolderName, produtoIXTEREN);
        }

        /// <summary>
        /// Confirms that the package's main DLL, named after the product's default value, reports
        /// that same value as ProductName and exactly the given version string as ProductVersion.
        /// Returns false if the DLL is absent, and throws NotImplementedException for a null
        /// product or one without a case.
        /// </summary>
        public bool ValidateProductPackage(ProdutoIXTEREN? produto, string path, string version)
        {
            FileVersionInfo fileVersionInfo = null;
            if (produto.HasValue)
            {
                switch (produto.Value)
                {
                    // Front -> ProductName deve ser o mesmo que o valor do enum, ProductVersion deve ser o mesmo que a versão do arquivo informado
                    case ProdutoIXTEREN.FrontOfficeCartao:
                    case ProdutoIXTEREN.FrontOfficeConsignado:
                    case ProdutoIXTEREN.FrontOfficeFGTS:

                    // Back -> ProductName deve ser o mesmo que o valor do enum, ProductVersion deve ser o mesmo que a versão do arquivo informado
                    case ProdutoIXTEREN.BackOfficeCartao:
                    case ProdutoIXTEREN.BackOfficeConsignado:
                    case ProdutoIXTEREN.BackOfficeFGTS:

                    case ProdutoIXTEREN.ComissoesBackOffice:
                    case ProdutoIXTEREN.ContabilBackOffice:
                    case ProdutoIXTEREN.Menu_FrontOffice:
                        // Web applications keep the DLL under bin, as <path>/bin/<default
                        // value>.dll.
                        fileVersionInfo = GetDllProductInfo(Path.Combine(path, "bin", produto.Value.ToDefaultValue() + ".dll"));
                        break;
                    // Api e BPO.Servicos -> DLL na raiz do pacote, ProductName deve ser o mesmo que o valor do enum, ProductVersion deve ser o mesmo que a versão do arquivo informado
                    case ProdutoIXTEREN.WebApiQITech:
                    case ProdutoIXTEREN.WebApiJwt:
                    case ProdutoIXTEREN.WebApiFGTS:
                    case ProdutoIXTEREN.WebApiConsignado:
                    case ProdutoIXTEREN.WebApi_BackOffice:
                    case ProdutoIXTEREN.BPOServico:
                        // APIs and the BPO service keep the DLL in the package root.
                        fileVersionInfo = GetDllProductInfo(Path.Combine(path, produto.Value.ToDefaultValue() + ".dll"));
                        break;
                    default:
                        throw new NotImplementedException();
                }
            }
            else
            {
                throw new NotImplementedException();
            }

            if (fileVersionInfo == null)
            {
                return false;
            }

            return fileVersionInfo.ProductName == produto.Value.ToDefaultValue() && fileVersionInfo.ProductVersion == version;
        }

        /// <summary>
        /// Logs and returns null when the file is missing. A null path also counts as missing,
        /// because File.Exists returns false for it; this matters in the backup step of Install.
        /// </summary>
        private FileVersionInfo GetDllProductInfo(string dllPath)
        {
            if (!File.Exists(dllPath))
            {
                _logger.LogError("DLL do produto não encontrada.");
                return null;
            }

            return FileVersionInfo.GetVersionInfo(dllPath);
        }

        /// <summary>
        /// Stores the options that Install and GetProductType read, and rejects null. Must be
        /// called before Install, and before validation when several back offices exist.
        /// </summary>
        internal void SetInstallOptions(IGmudOptions installOptions)
        {
            ArgumentNullException.ThrowIfNull(installOptions, nameof(installOptions));

            _installOptions = installOptions;
        }

        /// <summary>
        /// Copies an already validated package folder over the product's configured directory.
        /// Returns false, with no side effects, when the folder name is invalid or the target
        /// directory is unconfigured or missing. Exceptions in the stop, backup or copy steps are
        /// logged and rethrown after the finally block restarts what was stopped.
        /// </summary>
        internal bool Install(string path, ProdutoIXTEREN produto)
        {
            // Both separator kinds are trimmed so a path ending in / or \ still yields the package
            // folder name for PathValidator.
            var packageName = Path.GetFileName(path.TrimEnd([Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar]));

            // The parsed solutionName later decides pool handling and whether the extra JD.SQL run
            // happens.
            if (!PathValidator.ValidateDirectory(packageName, out string client, out string solutionName, out string version, out string branch))
            {
                _logger.LogError("Formato do diretório do pacote é inválido.");
                _logger.LogDebug("Path {0}", packageName);
                return false;
            }


            _logger.LogInformation("Inicio instalação do produto {Produto}", produto.ToDescription());

            var poolName = string.Empty;

            var productPath = GetProductPath(produto);
            if (string.IsNullOrWhiteSpace(productPath))
            {
                _logger.LogError("Impossível seguir com a instalação. Favor ajustar arquivo {appSettings}", _appSettings.GetPath());
                return false;
            }

            // An empty target counts as a first install; only files at its top level are checked
            // and subfolders are ignored. A first install skips the DLL lookup and the backup, and
            // uses robocopy options that also copy configuration files.
            var install = !Directory.EnumerateFiles(productPath).Any();

            string productDLLPath = null;

            if (!install)
            {
                // Looked up only for updates. It may be null if the bin folder or DLL is missing,
                // which leaves the backup name without a version.
                productDLLPath = GetProductFullPath(produto);
            }

            // The pool is handled only when RestartPool is true and the solution name contains
            // WEBAPP or WEBAPI in any casing; a null RestartPool counts as false.
            var stopPool = _installOptions.RestartPool.HasValue && _installOptions.RestartPool.Value && (solutionName.ToUpper().Contains("WEBAPP") || solutionName.ToUpper().Contains("WEBAPI"));
            // A backup needs Backup explicitly true and an existing installation.
            var createBackup = _installOptions.Backup.HasValue && _installOptions.Backup.Value && !install;
            var isWorkerServices = produto == ProdutoIXTEREN.BPOServico;

            try
            {
                if (stopPool)
                {
                    // For WorkerService and BPOServico, GetProductPool returns null, and a null or
                    // empty pool name skips StopPool.
                    poolName = GetProductPool(produto);

                    if (!string.IsNullOrEmpty(poolName))
                    {
                        _logger.LogInformation("Parando pool {Pool}", poolName);

                        _iisManager.StopPool(poolName);
                    }

                }

                if (isWorkerServices)
                {
                    // The BPO service is stopped before its files are replaced and is started
                    // again in the finally block.
                    _powershellManager.StopService(_appSettings.AmbienteAtual.NomeServicoBPOServicos);
                }

                if (createBackup)
                {
                    var productVersionInfo = GetDllProductInfo(productDLLPath);

                    _logger.LogInformation("Realizando backup do diretório atual {ProductPath}", productPath);
                    _logger.LogInformation("Versão atual {CurrentVersion}", productVersionInfo?.FileVersion);

                    // The archive name is <product default value>-<current FileVersion>_<local
                    // time as yyyyMMdd_HHmmss>.zip. When the DLL was not found the version part is
                    // empty, giving <value>-_<timestamp>.zip.
                    var destination = Path.Combine(_appSettings.AmbienteAtual.DiretorioGMUD_Backup, $"{produto.ToDefaultValue()}-{productVersionInfo?.FileVersion}_{DateTime.Now.ToString("yyyyMMdd_HHmmss")}.zip");

                    if (!Directory.Exists(_appSettings.AmbienteAtual.DiretorioGMUD_Backup))
                    {
                        Directory.CreateDirectory(_appSettings.AmbienteAtual.DiretorioGMUD_Backup);
                    }

                    // The backup finishes before robocopy runs, so a backup that throws means no
                    // files are copied.
                    ZipHelper.CreateZipFromDirectory(productPath, destination);
                    _logger.LogInformation("Backup realizado em: '{Destination}'", destination);
                }

                _logger.LogInformation("Inicio cópia arquivos");

                // The package folder is the source and the live product directory is the
                // destination. The options depend on the product family and on whether this is a
                // first install.
                RobocopyHelper.Run(path, productPath, GetRobocopyOptions(produto, _installOptions, install), _logger);

                _logger.LogInformation("Termino cópia arquivos");

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Erro durante instalação de pacote: {Message}", ex.Message);
                throw;
            }
            finally
            {
                // Runs on success and on failure, so the pool and service stopped above are
                // started again even when a step throws.
                if (stopPool)
                {
                    _iisManager.StartPool(poolName);
                }

                if (isWorkerServices)
                {
                    _powershellManager.StartService(_appSettings.AmbienteAtual.NomeServicoBPOServicos);
                }
            }

            // Runs only after a successful copy. Its own errors are logged and not rethrown, so
            // Install returns true even when procedure creation fails or is skipped.
            CriarProcedures(produto, solutionName.ToUpper().Contains("WEBAPP"));


            return true;
        }

        /// <summary>
        /// Runs JD.SQL.exe against the installed product's DLL folder. A missing bin folder,
        /// DiretorioJDSQL setting or JD.SQL.exe only logs a warning and skips the step.
        /// </summary>
        private void CriarProcedures(ProdutoIXTEREN produto, bool isWebApp)
        {
            var productPath = GetProductBinPath(produto);
            if (string.IsNullOrWhiteSpace(productPath))
            {
                _logger.LogWarning("Impossivel de criar procedures pois o caminho para o diretorio do produto não foi encontrado.");
            }
            else
            {
                if (string.IsNullOrWhiteSpace(_appSettings.AmbienteAtual.DiretorioJDSQL))
                {
                    _logger.LogWarning("Impossível de criar procedures. Diretório da JD.SQL não foi configurado no arquivo ('{0}')", _appSettings.GetPath());
                }
                else
                {
                    if (!File.Exists(Path.Combine(_appSettings.AmbienteAtual.DiretorioJDSQL, "JD.SQL.exe")))
                    {
                        _logger.LogWarning("Impossível de criar procedures. Diretório configurado não possui executavel JD.SQL.exe -> ('{0}')", _appSettings.AmbienteAtual.DiretorioJDSQL);
                    }
                    else
                    {
                        try
                        {
                            // -C runs for every product, and -A runs after it only for web
                            // applications. An exception from either is logged and not rethrown,
                            // so a failure in -C also skips -A.
                            JDSQLHelper.RunFromDir(_appSettings.AmbienteAtual.DiretorioJDSQL, productPath, "-C", _logger);

                            if (isWebApp)
                            {
                                JDSQLHelper.RunFromDir(_appSettings.AmbienteAtual.DiretorioJDSQL, productPath, "-A", _logger);
                            }
                        }
                        catch (Exception ex)
                        {
                            _logger.LogError(ex, "Erro durante criação de procedures: {Message}", ex.Message);
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Builds the robocopy argument string. /E copies subfolders including empty ones, /XO
        /// skips files older than the destination copy, /Z uses restartable mode, and /XD and /XF
        /// exclude folders and files.
        /// </summary>
        private string GetRobocopyOptions(ProdutoIXTEREN produto, IGmudOptions installOptions, bool install)
        {
            switch (produto)
            {
                case ProdutoIXTEREN.FrontOfficeCartao:
                case ProdutoIXTEREN.FrontOfficeConsignado:
                case ProdutoIXTEREN.FrontOfficeFGTS:
                case ProdutoIXTEREN.BackOfficeCartao:
                case ProdutoIXTEREN.BackOfficeConsignado:
                case ProdutoIXTEREN.BackOfficeFGTS:
                case ProdutoIXTEREN.ComissoesBackOffice:
                case ProdutoIXTEREN.ContabilBackOffice:
                case ProdutoIXTEREN.Menu_FrontOffice:

                    // Comunicados and Documentos are never copied for web applications. On
                    // updates, NLog.config and Configuracoes are also excluded so the settings
                    // already on the server survive; a first install copies them.
                    var options = $"/E /XO /Z /XD \"Comunicados\" /XD \"Documentos\"";
                    if (!install)
                    {
                        options += " /XF NLog.config /XD \"Configuracoes\" ";
                    }

                    return options;
                case ProdutoIXTEREN.WebApiQITech:
                case ProdutoIXTEREN.WebApiJwt:
                case ProdutoIXTEREN.WebApiFGTS:
                case ProdutoIXTEREN.WebApiConsignado:
                case ProdutoIXTEREN.WebApi_BackOffice:
                case ProdutoIXTEREN.BPOServico:

                    // For APIs and the BPO service, updates keep every existing appsettings.*
                    // file, while a first install copies them.
                    var apiOptions = $"/E /XO /Z";
                    if (!install)
                    {
                        apiOptions += $" /XF appsettings.*";
                    }

                    return apiOptions;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Looks up the configured install directory for a product in the current environment.
        /// Returns null, after logging an error, when there is no current environment, the setting
        /// is empty or the folder does not exist. A product with no case throws
        /// NotImplementedException.
        /// </summary>
        private string GetProductPath(ProdutoIXTEREN produto)
        {
            var path = string.Empty;

            if (_appSettings.AmbienteAtual == null)
            {
                _logger.LogError("Ambiente atual não configurado.");
                return null;
            }

            switch (produto)
            {
                case ProdutoIXTEREN.FrontOfficeCartao:
                    path = _appSettings.AmbienteAtual.DiretorioWebAppFrontCartao;
                    break;
                case ProdutoIXTEREN.FrontOfficeConsignado:
                    path = _appSettings.AmbienteAtual.DiretorioWebAppFrontConsig;
                    break;
                case ProdutoIXTEREN.FrontOfficeFGTS:
                    path = _appSettings.AmbienteAtual.DiretorioWebAppFrontFGTS;
                    break;
                case ProdutoIXTEREN.BackOfficeCartao:
                    path = _appSettings.AmbienteAtual.DiretorioWebAppBackCartao;
                    break;
                case ProdutoIXTEREN.BackOfficeConsignado:
                    path = _appSettings.AmbienteAtual.DiretorioWebAppBackConsig;
                    break;
                case ProdutoIXTEREN.BackOfficeFGTS:
                    path = _appSettings.AmbienteAtual.DiretorioWebAppBackFGTS;
                    break;
                case ProdutoIXTEREN.ComissoesBackOffice:
                    path = _appSettings.AmbienteAtual.DiretorioWebAppComissoes;
                    break;
                case ProdutoIXTEREN.ContabilBackOffice:
                    path = _appSettings.AmbienteAtual.DiretorioWebAppContabil;
                    break;
                case ProdutoIXTEREN.WebApiQITech:
                    path = _appSettings.AmbienteAtual.DiretorioWebApiQiTech;
                    break;
                case ProdutoIXTEREN.WebApiJwt:
                    path = _appSettings.AmbienteAtual.DiretorioWebApiJWT;
                    break;
                case ProdutoIXTEREN.BPOServico:
                    path = _appSettings.AmbienteAtual.DiretorioBPOServicos;
                    break;
                case ProdutoIXTEREN.WebApiConsignado:
                    path = _appSettings.AmbienteAtual.DiretorioWebApiConsig;
                    break;
                case ProdutoIXTEREN.Menu_FrontOffice:
                    path = _appSettings.AmbienteAtual.DiretorioWebAppMenu;
                    break;
                case ProdutoIXTEREN.WebApi_BackOffice:
                    path = _appSettings.AmbienteAtual.DiretorioWebApiRela;
                    break;
                default:
                    throw new NotImplementedException();
            }

            if (string.IsNullOrEmpty(path))
            {
                _logger.LogError("Ambiente {Ambiente} - Diretório do produto '{Produto}' não configurado. Favor verificar appsettings.json.", _appSettings.AmbienteAtual.Nome, produto.ToDefaultValue());
                return null;
            }

            if (!System.IO.Directory.Exists(path))
            {
                _logger.LogError("Ambiente {Ambiente} - Diretório do produto '{Produto}' não existe ('{ProductPath}'). Favor verificar appsettings.json.", _appSettings.AmbienteAtual.Nome, produto.ToDefaultValue(), path);
                return null;
            }

            return path;
        }

        /// <summary>
        /// Returns the full path of the installed product DLL, &lt;bin folder&gt;/&lt;default
        /// value&gt;.dll, or null when the bin folder or the DLL is missing. Install uses it only
        /// to read the current version for the backup name.
        /// </summary>
        private string GetProductFullPath(ProdutoIXTEREN produto)
        {
            var binPath = GetProductBinPath(produto);
            if (string.IsNullOrEmpty(binPath))
            {
                return null;
            }

            var path = Path.Combine(binPath, produto.ToDefaultValue() + ".dll");

            if (!File.Exists(path))
            {
                _logger.LogError("Ambiente {Ambiente} - DLL do produto '{Produto}' não encontrada no diretório esperado: {FullPath}.", _appSettings.AmbienteAtual.Nome, produto.ToDefaultValue(), path);
                return null;
            }

            return path;
        }

        /// <summary>
        /// Follows the same layout rule as ValidateProductPackage: web applications under bin, APIs
        /// and the BPO service in the product root. Returns null when the product directory or that
        /// folder is missing.
        /// </summary>
        private string GetProductBinPath(ProdutoIXTEREN produto)
        {
            var path = GetProductPath(produto);
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            string binPath;
            switch (produto)
            {
                case ProdutoIXTEREN.FrontOfficeCartao:
                case ProdutoIXTEREN.FrontOfficeConsignado:
                case ProdutoIXTEREN.FrontOfficeFGTS:
                case ProdutoIXTEREN.BackOfficeCartao:
                case ProdutoIXTEREN.BackOfficeConsignado:
                case ProdutoIXTEREN.BackOfficeFGTS:
                case ProdutoIXTEREN.ComissoesBackOffice:
                case ProdutoIXTEREN.ContabilBackOffice:
                case ProdutoIXTEREN.Menu_FrontOffice:
                    binPath = Path.Combine(path, "bin");
                    break;
                case ProdutoIXTEREN.WebApiQITech:
                case ProdutoIXTEREN.WebApiJwt:
                case ProdutoIXTEREN.WebApiFGTS:
                case ProdutoIXTEREN.WebApiConsignado:
                case ProdutoIXTEREN.WebApi_BackOffice:
                case ProdutoIXTEREN.BPOServico:
                    binPath = path;
                    break;
                default:
                    throw new NotImplementedException();
            }

            if (!Directory.Exists(binPath))
            {
                _logger.LogError("Ambiente {Ambiente} - Diretório das DLLs do produto '{Produto}' não existe ('{ProductPath}'). Favor verificar appsettings.json.", _appSettings.AmbienteAtual.Nome, produto.ToDefaultValue(), binPath);
                return null;
            }

            return binPath;
        }

        /// <summary>
        /// Maps a product to its IIS pool name from the current environment. WorkerService and
        /// BPOServico fall through to null, and other unlisted products throw
        /// NotImplementedException. An empty setting is returned as is, and Install treats null and
        /// empty alike by stopping no pool.
        /// </summary>
        private string GetProductPool(ProdutoIXTEREN produto)
        {
            switch (produto)
            {
                case ProdutoIXTEREN.FrontOfficeCartao:
                    return _appSettings.AmbienteAtual.PoolWebAppFrontCartao;
                case ProdutoIXTEREN.FrontOfficeConsignado:
                    return _appSettings.AmbienteAtual.PoolWebAppFrontConsig;
                case ProdutoIXTEREN.FrontOfficeFGTS:
                    return _appSettings.AmbienteAtual.PoolWebAppFrontFGTS;
                case ProdutoIXTEREN.BackOfficeCartao:
                    return _appSettings.AmbienteAtual.PoolWebAppBackCartao;
                case ProdutoIXTEREN.BackOfficeConsignado:
                    return _appSettings.AmbienteAtual.PoolWebAppBackConsig;
                case ProdutoIXTEREN.BackOfficeFGTS:
                    return _appSettings.AmbienteAtual.PoolWebAppBackFGTS;
                case ProdutoIXTEREN.ComissoesBackOffice:
                    return _appSettings.AmbienteAtual.PoolWebAppComissoes;
                case ProdutoIXTEREN.ContabilBackOffice:
                    return _appSettings.AmbienteAtual.PoolWebAppContabil;
                case ProdutoIXTEREN.WebApiQITech:
                    return _appSettings.AmbienteAtual.PoolWebApiQiTech;
                case ProdutoIXTEREN.WebApiJwt:
                    return _appSettings.AmbienteAtual.PoolWebApiJWT;
                case ProdutoIXTEREN.WebApiConsignado:
                    return _appSettings.AmbienteAtual.PoolWebApiConsig;
                case ProdutoIXTEREN.Menu_FrontOffice:
                    return _appSettings.AmbienteAtual.PoolWebAppMenu;
                case ProdutoIXTEREN.WebApi_BackOffice:
                    return _appSettings.AmbienteAtual.PoolWebApiRela;
                case ProdutoIXTEREN.WorkerService:
                case ProdutoIXTEREN.BPOServico:
                    break;
                default:
                    throw new NotImplementedException();
            }

            return null;
        }
    }
}
