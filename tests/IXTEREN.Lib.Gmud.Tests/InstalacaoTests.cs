/*
 * Tests installing packages from a folder, a zip or a URL. Each Validate* method finds the package
 * and returns its path and product. Instalar then passes these to SetInstallOptions followed by
 * Install. Pacote builds package folders holding a real assembly stamped with a product name and
 * version, so reading the installed DLL's ProductVersion shows which package was copied. The tests
 * check several things: local config files survive updates, backups are made, pools and services
 * are stopped before the copy and started after it in log order, and JD.SQL commands run after a
 * successful copy.
 */
using System.Diagnostics;
using System.Reflection;
using System.Reflection.Emit;
using IXTEREN.Lib.Gmud.Helpers;
using IXTEREN.Lib.Gmud.Models;
using JD.Clientes;
using JD.Util.Tipos;

namespace IXTEREN.Lib.Gmud.Tests;

/// <summary>
/// The install job from past the licence check: the Validate* methods, SetInstallOptions and
/// Install, as InstallAsync joins them.
/// </summary>
public class InstalacaoTests
{
    /// <summary>
    /// Prefix for package URLs. A zip name not registered in Servidor.Arquivos makes the download
    /// throw HttpRequestException, as the URL test shows.
    /// </summary>
    private const string Url = "https://sistema.entregas.example/Entregas/Lanlalor/";

    /// <summary>
    /// A product DLL whose ProductName and ProductVersion are the product's name and the version.
    /// </summary>
    private static void EscreverDll(string caminho, string produto, string versao)
    {
        // Builds an attribute through its single-string constructor. The three attributes carry
        // the product name and version that Versao later reads back through FileVersionInfo.
        CustomAttributeBuilder Atributo<T>(string valor) where T : Attribute => new(typeof(T).GetConstructor([typeof(string)])!, [valor]);
        var assembly = new PersistedAssemblyBuilder(new AssemblyName(produto), typeof(object).Assembly,
            [Atributo<AssemblyProductAttribute>(produto), Atributo<AssemblyInformationalVersionAttribute>(versao), Atributo<AssemblyFileVersionAttribute>(versao)]);
        assembly.DefineDynamicModule(produto).DefineType("Produto", TypeAttributes.Public).CreateType();
        Directory.CreateDirectory(Path.GetDirectoryName(caminho)!);
        assembly.Save(caminho);
    }

    /// <summary>
    /// A package folder: the product DLL (under bin for a web app), its settings and a procedure.
    /// </summary>
    private static string Pacote(Cenario cenario, string nome, ProdutoIXTEREN produto, string versao, string dll, params string[] arquivos)
    {
        var pasta = cenario.Pasta(Path.Combine("pacotes", nome));
        // dll is the subfolder that holds the product DLL and procedures.sql, and is empty when
        // they sit at the package root. For example, dll "bin" with "Web.config" gives
        // pacotes/<nome>/bin/<product>.dll, bin/procedures.sql and Web.config. Every extra file
        // contains "pacote " plus the version, so tests can tell package content from local edits.
        EscreverDll(Path.Combine(pasta, dll, produto.ToDefaultValue() + ".dll"), produto.ToDefaultValue(), versao);
        foreach (var arquivo in arquivos.Append(Path.Combine(dll, "procedures.sql")))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(pasta, arquivo))!);
            File.WriteAllText(Path.Combine(pasta, arquivo), "pacote " + versao);
        }

        return pasta;
    }

    private static bool Instalar(Cenario cenario, Opcoes opcoes, (string Caminho, ProdutoIXTEREN? Produto) pacote)
    {
        // Install options are set just before Install. The ! assumes a product was found; a null
        // product makes .Value throw InvalidOperationException.
        cenario.Pacotes.SetInstallOptions(opcoes);
        return cenario.Pacotes.Install(pacote.Caminho, pacote.Produto!.Value);
    }

    private static string Versao(string dll) => FileVersionInfo.GetVersionInfo(dll).ProductVersion!;

    private static Cenario FrontCartao(Sigla.Clientes cliente)
    {
        var cenario = new Cenario(cliente) { Entrada = new Respostas(_ => "senha-app") };
        // The front folder exists before any install, and FullName gives its absolute path.
        cenario.Ambiente.DiretorioWebAppFrontCartao = Directory.CreateDirectory(cenario.Pasta("front")).FullName;
        cenario.Ambiente.PoolWebAppFrontCartao = "PoolFrontCartao";
        return cenario;
    }

    [Fact]
    public void Pasta_InstalaEAtualizaComBackupPoolExclusoesEProcedures()
    {
        using var cenario = FrontCartao(Sigla.Clientes.J17DIFERENCIADO);
        cenario.Iis.CreatePool("PoolFrontCartao");
        var v1 = Pacote(cenario, "WebAppFrontCartao-J17DIFERENCIADO-v1.0.0.0-HML", ProdutoIXTEREN.FrontOfficeCartao, "1.0.0.0", "bin", "Web.config", "NLog.config", "Configuracoes/conexao.config");
        // The folder name carries the product, client, version and environment. ValidateDirectory
        // turns it into the (path, product) pair that Install takes.
        Assert.True(Instalar(cenario, new Opcoes(v1), cenario.Pacotes.ValidateDirectory(v1)));
        Assert.Equal("1.0.0.0", Versao(cenario.Pasta("front/bin/WebAppFrontCartao.dll")));
        // Local edits to two config files, which the update below must keep.
        File.WriteAllText(cenario.Pasta("front/NLog.config"), "local");
        File.WriteAllText(cenario.Pasta("front/Configuracoes/conexao.config"), "local");

        var v2 = Pacote(cenario, "WebAppFrontCartao-J17DIFERENCIADO-v2.0.0.0-HML", ProdutoIXTEREN.FrontOfficeCartao, "2.0.0.0", "bin", "Web.config", "NLog.config", "Configuracoes/conexao.config");
        var log = cenario.Log;
        // The log is cleared so the index checks below see only lines from the update.
        log.Mensagens.Clear();
        Assert.True(Instalar(cenario, new Opcoes(v2) { Backup = true, RestartPool = true }, cenario.Pacotes.ValidateDirectory(v2)));

        Assert.Equal("2.0.0.0", Versao(cenario.Pasta("front/bin/WebAppFrontCartao.dll")));
        Assert.Equal("pacote 2.0.0.0", File.ReadAllText(cenario.Pasta("front/Web.config")));
        Assert.Equal("local", File.ReadAllText(cenario.Pasta("front/NLog.config")));
        Assert.Equal("local", File.ReadAllText(cenario.Pasta("front/Configuracoes/conexao.config")));
        // The backup is a zip named after the product and the replaced version, 1.0.0.0. Its
        // entries start at the install folder's name, for example front/NLog.config.
        var backup = Assert.Single(Directory.GetFiles(cenario.Ambiente.DiretorioGMUD_Backup, "WebAppFrontCartao-1.0.0.0_*.zip"));
        Assert.Contains(System.IO.Compression.ZipFile.OpenRead(backup).Entries, e => e.FullName == "front/NLog.config");
        // The pattern requires an index of at least 0 and captures it. A missing stop line
        // therefore fails the test instead of comparing -1. The pool must stop before the copy
        // starts and start after the copy ends.
        Assert.True(log.Indice("Pool 'PoolFrontCartao' parado.") is >= 0 and var parado && parado < log.Indice("Inicio cópia arquivos"));
        Assert.True(log.Indice("Termino cópia arquivos") < log.Indice("Pool 'PoolFrontCartao' iniciado."));
        Assert.Equal("Started", cenario.Ler("(Get-WebAppPoolState -Name 'PoolFrontCartao').Value"));
        // Both JD.SQL runs point at bin, where the DLL and procedures.sql were placed.
        Assert.Contains($"Debug: JD.SQL -C -P {cenario.Pasta("front/bin")}", log.Mensagens);
        Assert.Contains($"Debug: JD.SQL -A -P {cenario.Pasta("front/bin")}", log.Mensagens);
        Assert.Contains("Debug: Script encontrado: procedures.sql", log.Mensagens);
    }

    [Fact]
    public void Zip_ExtraiOArquivoInformadoEInstala()
    {
        using var cenario = FrontCartao(Sigla.Clientes.J17DIFERENCIADO);
        var pasta = Pacote(cenario, "WebAppFrontCartao-J17DIFERENCIADO-v1.0.0.0-HML", ProdutoIXTEREN.FrontOfficeCartao, "1.0.0.0", "bin", "Web.config");
        var zip = cenario.Pasta("recebidos/WebAppFrontCartao-1.0.0.0-HML.zip");
        Directory.CreateDirectory(cenario.Pasta("recebidos"));
        ZipHelper.CreateZipFromDirectory(pasta, zip);

        // Extracts the zip and returns its path and product. The last assertion shows that a
        // second call returns the same pair.
        var pacote = cenario.Pacotes.ValidateZipFileAndExtractPackage(zip);
        Assert.True(Instalar(cenario, new Opcoes(zip), pacote));

        Assert.Equal("1.0.0.0", Versao(cenario.Pasta("front/bin/WebAppFrontCartao.dll")));
        Assert.True(File.Exists(cenario.Pasta("front/Web.config")));
        Assert.Equal(pacote, cenario.Pacotes.ValidateZipFileAndExtractPackage(zip));
    }

    [Fact]
    public async Task Url_BaixaExtraiEInstala_SemBaixarDeNovoOQueJaExiste()
    {
        using var cenario = FrontCartao(Sigla.Clientes.Lanlalor);
        var pasta = Pacote(cenario, "WebAppFrontCartao-Lanlalor-v1.0.0.0-HML", ProdutoIXTEREN.FrontOfficeCartao, "1.0.0.0", "bin", "Web.config");
        ZipHelper.CreateZipFromDirectory(pasta, cenario.Pasta("pacote.zip"));
        // The scenario's server will return these zip bytes for this URL.
        cenario.Servidor.Arquivos[Url + "WebAppFrontCartao-1.0.0.0-HML.zip"] = File.ReadAllBytes(cenario.Pasta("pacote.zip"));

        var pacote = await cenario.Pacotes.ValidateURLAndDownloadPackage(Url + "WebAppFrontCartao-1.0.0.0-HML.zip");
        Assert.True(Instalar(cenario, new Opcoes(Url), pacote));
        Assert.Equal("1.0.0.0", Versao(cenario.Pasta("front/bin/WebAppFrontCartao.dll")));

        // Calling again with false gives the same pair, and the server still counts a single
        // request, so the package already on disk was not downloaded again.
        Assert.Equal(pacote, await cenario.Pacotes.ValidateURLAndDownloadPackage(Url + "WebAppFrontCartao-1.0.0.0-HML.zip", false));
        Assert.Equal(1, cenario.Servidor.Pedidos);
        await Assert.ThrowsAsync<HttpRequestException>(() => cenario.Pacotes.ValidateURLAndDownloadPackage(Url + "WebAppFrontCartao-2.0.0.0-HML.zip"));
    }

    [Fact]
    public void BpoServicos_ZipEmPastasComEspaco_ParaOServicoCopiaEIniciaDeNovo()
    {
        using var cenario = new Cenario(Sigla.Clientes.J17DIFERENCIADO);
        // Both the GMUD and service folders contain spaces.
        cenario.Ambiente.DiretorioGMUD = cenario.Pasta("gmud bpo");
        cenario.Ambiente.DiretorioBPOServicos = cenario.Pasta("BPO Servicos");
        EscreverDll(cenario.Pasta("BPO Servicos/BPO.Servicos.dll"), "BPO.Servicos", "1.0.0.0");
        // Installed before the package was made: a zip keeps times to 2 s, and /XO skips older files.
        File.SetLastWriteTime(cenario.Pasta("BPO Servicos/BPO.Servicos.dll"), DateTime.Now.AddDays(-1));
        File.WriteAllText(cenario.Pasta("BPO Servicos/appsettings.json"), "local");
        // The service is registered with an empty user and a null password, then started, so the
        // install has to stop it.
        cenario.Servicos.CreateService("BPO.Servicos", "BPO", "Serviços", cenario.Pasta("BPO Servicos/BPO.Servicos.exe"), "", null!);
        cenario.Servicos.StartService("BPO.Servicos");
        // An empty dll subfolder puts the DLL and procedures.sql at the package root, as in the
        // service folder.
        var pasta = Pacote(cenario, "BPO.Servicos-J17DIFERENCIADO-v2.0.0.0-HML", ProdutoIXTEREN.BPOServico, "2.0.0.0", "", "appsettings.json", "BPO.Servicos.exe");
        var zip = cenario.Pasta("BPO.Servicos-2.0.0.0-HML.zip");
        ZipHelper.CreateZipFromDirectory(pasta, zip);
        var log = cenario.Log;
        log.Mensagens.Clear();

        Assert.True(Instalar(cenario, new Opcoes(zip) { Backup = true, RestartPool = true }, cenario.Pacotes.ValidateZipFileAndExtractPackage(zip)));

        Assert.Equal("2.0.0.0", Versao(cenario.Pasta("BPO Servicos/BPO.Servicos.dll")));
        Assert.True(File.Exists(cenario.Pasta("BPO Servicos/BPO.Servicos.exe")));
        // The local appsettings.json survives even though the package ships one.
        Assert.Equal("local", File.ReadAllText(cenario.Pasta("BPO Servicos/appsettings.json")));
        Assert.Single(Directory.GetFiles(cenario.Ambiente.DiretorioGMUD_Backup, "BPO.Servicos-1.0.0.0_*.zip"));
        // The service stop and start appear in the log as PowerShell script invocations, on either
        // side of the copy.
        Assert.True(log.Indice("Invoking script: Stop-") is >= 0 and var parado && parado < log.Indice("Inicio cópia arquivos"));
        Assert.True(log.Indice("Termino cópia arquivos") < log.Indice("Invoking script: Start"));
        Assert.Equal("Running", cenario.Ler("(Get-Service -Name 'BPO.Servicos').Status"));
        Assert.Contains($"Debug: JD.SQL -C -P {cenario.Pasta("BPO Servicos")}", log.Mensagens);
        // Unlike the web app install, the service install logs no JD.SQL -A run.
        Assert.DoesNotContain(log.Mensagens, m => m.StartsWith("Debug: JD.SQL -A"));
    }

    [Fact]
    public void WebApiRela_ValidaEInstalaComoAsOutrasApis()
    {
        using var cenario = new Cenario(Sigla.Clientes.J17INSS);
        cenario.Ambiente.DiretorioWebApiRela = Directory.CreateDirectory(cenario.Pasta("rela")).FullName;
        // The product passed is WebApi_BackOffice, and the file is asserted as
        // rela/WebApiRela.dll. So ToDefaultValue of that value gives WebApiRela, which also names
        // the package folder.
        var pasta = Pacote(cenario, "WebApiRela-J17INSS-v1.0.0.0-HML", ProdutoIXTEREN.WebApi_BackOffice, "1.0.0.0", "", "appsettings.json");
        var zip = cenario.Pasta("WebApiRela-1.0.0.0-HML.zip");
        ZipHelper.CreateZipFromDirectory(pasta, zip);

        Assert.True(Instalar(cenario, new Opcoes(zip), cenario.Pacotes.ValidateZipFileAndExtractPackage(zip)));

        Assert.Equal("1.0.0.0", Versao(cenario.Pasta("rela/WebApiRela.dll")));
        Assert.Contains($"Debug: JD.SQL -C -P {cenario.Pasta("rela")}", cenario.Log.Mensagens);
    }

    [Fact]
    public void Copia_QueFalha_NaoTerminaComoSucesso()
    {
        using var cenario = FrontCartao(Sigla.Clientes.J17DIFERENCIADO);
        var ausente = cenario.Pasta("pacotes/WebAppFrontCartao-J17DIFERENCIADO-v1.0.0.0-HML");

        // The package folder is never created, so the copy throws IOException, and no JD.SQL step
        // follows.
        Assert.Throws<IOException>(() => Instalar(cenario, new Opcoes(ausente), (ausente, ProdutoIXTEREN.FrontOfficeCartao)));
        Assert.DoesNotContain(cenario.Log.Mensagens, m => m.StartsWith("Debug: JD.SQL"));
    }

    [Fact]
    public void Pacote_DeOutraVersaoOuProdutoDesconhecido_Recusado()
    {
        using var cenario = FrontCartao(Sigla.Clientes.J17DIFERENCIADO);
        var pasta = Pacote(cenario, "WebAppFrontCartao-J17DIFERENCIADO-v2.0.0.0-HML", ProdutoIXTEREN.FrontOfficeCartao, "1.0.0.0", "bin");
        var zip = cenario.Pasta("WebAppFrontCartao-2.0.0.0-HML.zip");
        ZipHelper.CreateZipFromDirectory(pasta, zip);

        Assert.Equal("Pacote descompactado inválido.", Assert.Throws<InvalidDataException>(() => cenario.Pacotes.ValidateZipFileAndExtractPackage(zip)).Message);
        // An unknown product in the name gives a null product, not an exception. An unknown client
        // in the name throws instead.
        Assert.Null(cenario.Pacotes.ValidateDirectory("Desconhecido-J17DIFERENCIADO-v1.0.0.0-HML").produto);
        Assert.Throws<InvalidDataException>(() => cenario.Pacotes.ValidateDirectory("WebAppFrontCartao-XPTO-v1.0.0.0-HML"));
    }

    [Fact]
    public void BackOffice_ClienteComVarios_PrecisaEscolher()
    {
        using var cenario = new Cenario(Sigla.Clientes.J17FGTS_INSS);
        const string pasta = "WebAppBackOffice-J17FGTS_INSS-v1.0.0.0-HML";

        cenario.Pacotes.SetInstallOptions(new Opcoes(pasta));
        // Without EProdutoIXTEREN, this client's back-office folder can't be resolved to one
        // product and throws. Setting it picks the product.
        Assert.Throws<InvalidDataException>(() => cenario.Pacotes.ValidateDirectory(pasta));
        cenario.Pacotes.SetInstallOptions(new Opcoes(pasta) { EProdutoIXTEREN = ProdutoIXTEREN.BackOfficeFGTS });
        Assert.Equal(ProdutoIXTEREN.BackOfficeFGTS, cenario.Pacotes.ValidateDirectory(pasta).produto);

        // Switches the current client; for this client the same kind of folder resolves to a
        // product without a choice.
        Sigla.DefineCliente(Sigla.Clientes.J17INSS);
        cenario.Pacotes.SetInstallOptions(new Opcoes(pasta));
        Assert.Equal(ProdutoIXTEREN.BackOfficeConsignado, cenario.Pacotes.ValidateDirectory("WebAppBackOffice-J17INSS-v1.0.0.0-HML").produto);
    }
}
