/*
 * Tests the environment setup job of ConfigService, entered past its licence check. ExecutarPassos
 * builds a ConfigService from the scenario and writes, by reflection, the two private fields that
 * Setup would have set. It then invokes the named step methods in the order given, so each test
 * picks which steps run. Prompts are answered by the Respuestas object set on the scenario. Each
 * test then checks the recorded prompts, the log lines, and the folders, pools and services left
 * under the scenario folder. One test calls Setup itself to check that it stops before any step
 * when there is no environment or the licence is unusable.
 */
using System.Reflection;
using IXTEREN.Lib.Gmud.Managers;
using IXTEREN.Lib.Gmud.Models;
using IXTEREN.Lib.Gmud.Services;
using JD.Clientes;
using JD.Util;

namespace IXTEREN.Lib.Gmud.Tests;

/// <summary>
/// The setup job. Setup's steps run from past the licence check: _ambiente and _configOptions set
/// as Setup sets them, then the steps in Setup's order.
/// </summary>
public class ConfiguracaoTests
{
    /// <summary>
    /// These are the steps in the order Setup runs them. The full setup test puts
    /// InstalarPreRequisitos in front of them, and its expected prompt list follows this same
    /// order.
    /// </summary>
    private static readonly string[] Passos = ["SetarPermissaoNetFramework", "ConfigurarProdutos", "CriarUsuario", "CriarDiretorios", "CriarIISPools", "CriarServicos", "CriarUDLs"];

    /// <summary>
    /// appSettings is a parameter so the licence test can pass an empty AppSettings with no
    /// environment in it. Each call makes a new DirectoryManager, DownloadManager and
    /// DoctorService. Downloads go through an HttpClient built on the scenario's handler,
    /// cenario.Servidor.
    /// </summary>
    private static ConfigService Config(Cenario cenario, AppSettings appSettings) => new(appSettings, cenario.Usuarios,
        new DirectoryManager(appSettings, cenario.Log.De<DirectoryManager>()), cenario.Iis, cenario.Servicos,
        new DownloadManager(new HttpClient(cenario.Servidor), cenario.Log.De<DownloadManager>()), cenario.PowerShell,
        cenario.Entrada, new DoctorService(appSettings, cenario.Entrada, cenario.Log.De<DoctorService>()), cenario.Log.De<ConfigService>());

    private static void ExecutarPassos(Cenario cenario, ConfigOptions opcoes, params string[] passos)
    {
        var config = Config(cenario, cenario.AppSettings);
        // Setup fills these two fields after its licence check. Writing them here lets the steps
        // run as if Setup had got that far. A name that doesn't match a field makes GetField
        // return null, and the ! then turns the SetValue call into a NullReferenceException.
        typeof(ConfigService).GetField("_ambiente", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(config, cenario.Ambiente);
        typeof(ConfigService).GetField("_configOptions", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(config, opcoes);
        foreach (var passo in passos)
        {
            // Both private and public instance methods are searched. A step with no parameters
            // gets an empty argument list, and any other step gets a single false; a step whose
            // parameters don't fit that makes Invoke throw. An exception raised inside a step
            // comes out wrapped in TargetInvocationException.
            var metodo = typeof(ConfigService).GetMethod(passo, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)!;
            metodo.Invoke(config, metodo.GetParameters().Length == 0 ? [] : [false]);
        }
    }

    [Fact]
    public void Setup_ClienteCartao_CriaPastasAcessoIniPoolsEServico()
    {
        using var cenario = new Cenario(Sigla.Clientes.Lanlalor);
        var ambiente = cenario.Ambiente;
        (ambiente.UsarNovoAcesso, ambiente.DiretorioJDSQL, ambiente.DiretorioGMUD) = (true, null, null);
        (ambiente.PoolWebAppAcessoCartao, ambiente.PoolWebAppFrontCartao, ambiente.PoolWebApiQiTech) = ("PoolAcessoCartao", "PoolFrontCartao", "PoolQiTech");
        // An empty BPO.Servicos.exe is placed in the bpo folder before the steps run. The last
        // assertion expects this file's path as the service binary.
        File.WriteAllText(Directory.CreateDirectory(cenario.Pasta("bpo")).FullName + "/BPO.Servicos.exe", "");
        cenario.Entrada = Respostas.Para(("WebAppAcessoCartao", cenario.Pasta("acesso")), ("WebAppFrontCartao", cenario.Pasta("front")),
            ("BPOServicos", cenario.Pasta("bpo")), ("UDLs", cenario.Pasta("udls")), ("JD.SQL", cenario.Pasta("jdsql")), ("GMUDs", cenario.Pasta("gmud")),
            ("senha usuario db", "senha-db"), ("usuario db", "userdb"), ("senha", "senha-app"));

        // InstalarPreRequisitos runs first, followed by every step in Passos. Both pool creation
        // and prerequisite installation are switched on.
        ExecutarPassos(cenario, new ConfigOptions { CriarPool = true, InstalarPreRequisitos = true }, ["InstalarPreRequisitos", .. Passos]);

        Assert.Contains("Warning: Necessário instalar dotnet hosting bundle", cenario.Log.Mensagens);
        Assert.Contains("Information: Successfully installed Windows feature: Web-Server,Web-Asp-Net45", cenario.Log.Mensagens);
        Assert.Contains("Information: IIS reiniciado com sucesso.", cenario.Log.Mensagens);
        // Prompts are compared in order. First come the product folders, then the UDL, JD.SQL and
        // GMUD folders, then the new user password twice, then the database user and password, and
        // last the application user's password. Changing the step order or the products asked for
        // this client changes this list.
        Assert.Equal(["Informe o diretório do WebAppAcessoCartao: ", "Informe o diretório do WebAppFrontCartao: ", "Informe o diretório da BPOServicos: ",
            "Informe o diretório das UDLs: ", "Informe o diretório da JD.SQL: ", "Informe o diretório para GMUDs: ", "Nova senha para usuário: ",
            "Repita a mesma senha: ", "Informar usuario db: ", "Informar senha usuario db: ", "Favor informar a senha do usuario userbks_app: "], cenario.Entrada.Perguntas);
        // The GMUD folder is expected to get both its Entregas and Backup subfolders.
        Assert.All(["acesso", "front", "udls", "jdsql", "gmud/Entregas", "gmud/Backup"], pasta => Assert.True(Directory.Exists(cenario.Pasta(pasta)), pasta));
        var criptografia = FactoryUtil.CreateCriptografia("3DES");
        // The test encrypts the database user and password with its own criptografia instance and
        // compares the whole file line by line. This checks the section header, the key names and
        // the encrypted values in one assertion.
        Assert.Equal(["[ACESSO]", "USERNAME=" + criptografia.Criptografar("userdb"), "PASSWORD=" + criptografia.Criptografar("senha-db")], File.ReadAllLines(cenario.Pasta("udls/ACESSO.ini")));
        Assert.Contains("Information: Arquivo ACESSO.ini já existe.", cenario.Log.Mensagens);
        // The access and QiTech pools get an empty managedRuntimeVersion, while the front pool
        // gets v4.0. One state file per pool is expected, three in all.
        Assert.Equal(("", "v4.0", ""), ((string?)cenario.Pool("PoolAcessoCartao")["managedRuntimeVersion"],
            (string?)cenario.Pool("PoolFrontCartao")["managedRuntimeVersion"], (string?)cenario.Pool("PoolQiTech")["managedRuntimeVersion"]));
        Assert.Equal(3, Directory.GetFiles(cenario.Pasta("estado-windows/pools")).Length);
        // The display name joins the client and product. The binary path is quoted, and the
        // account is userbks_app, the user whose password was asked for last.
        Assert.Equal($"IXTEREN Lanlalor - Serviços LanlaLor \"{cenario.Pasta("bpo/BPO.Servicos.exe")}\" userbks_app",
            cenario.Ler("$s = Get-Service -Name 'BPO.Servicos'; \"$($s.DisplayName) $($s.BinaryPathName) $($s.UserName)\""));
    }

    [Fact]
    public void CriarUsuario_SenhasDiferentes_PedeDeNovo()
    {
        using var cenario = new Cenario(Sigla.Clientes.J17DIFERENCIADO);
        // Answers a and b differ, so CriarUsuario logs one mismatch error and asks again. Then c
        // and c match, for four prompts in all. A fifth prompt would dequeue from an empty queue
        // and throw InvalidOperationException.
        var senhas = new Queue<string>(["a", "b", "c", "c"]);
        cenario.Entrada = new Respostas(_ => senhas.Dequeue());

        ExecutarPassos(cenario, new ConfigOptions(), "CriarUsuario");

        Assert.Equal(4, cenario.Entrada.Perguntas.Count);
        Assert.Single(cenario.Log.Mensagens, "Error: Senhas não correspondem.");
    }

    [Fact]
    public void Setup_SemAmbienteOuComLicencaInvalida_NaoExecutaNenhumPasso()
    {
        using var cenario = new Cenario(Sigla.Clientes.J17DIFERENCIADO);
        cenario.Ambiente.Licença = "licenca-invalida";
        var opcoes = new ConfigOptions { CriarPool = true };

        // This AppSettings has no environment, so Setup returns without throwing.
        Config(cenario, new AppSettings()).Setup(opcoes);
        // With the scenario's settings, the invalid licence makes Setup throw an ArgumentException
        // or a subtype.
        Assert.ThrowsAny<ArgumentException>(() => Config(cenario, cenario.AppSettings).Setup(opcoes));

        // Neither call reached a step: nothing was asked, and the start-of-configuration line was
        // never logged.
        Assert.Empty(cenario.Entrada.Perguntas);
        Assert.DoesNotContain(cenario.Log.Mensagens, m => m.Contains("Inicio configuração"));
        Assert.Contains(cenario.Log.Mensagens, m => m.StartsWith("Error: Impossível de configurar ambientes"));
    }

    [Fact]
    public void GmudService_ConfigurarProdutos_PedeAsPastasDosProdutosDoCliente()
    {
        using var cenario = new Cenario(Sigla.Clientes.Lanlalor);
        cenario.Ambiente.DiretorioJDSQL = null;
        cenario.Entrada = new Respostas(p => cenario.Pasta("x"));
        // Made before the environment is chosen, as InstallAsync chooses it after construction.
        cenario.AppSettings.Ambientes.Atual = new();
        var gmud = new GmudService(cenario.AppSettings, cenario.Iis, cenario.Servicos, cenario.Entrada,
            new DoctorService(cenario.AppSettings, cenario.Entrada, cenario.Log.De<DoctorService>()), cenario.Log.De<GmudService>(),
            new DownloadManager(new HttpClient(cenario.Servidor), cenario.Log.De<DownloadManager>()), cenario.Pacotes);
        // The service was built while Atual was an empty environment. A correct prompt list below
        // therefore shows that ConfigurarProdutos reads the environment when it is called.
        cenario.AppSettings.Ambientes.Atual = cenario.Ambiente;

        gmud.ConfigurarProdutos();

        // Each prompt's second-to-last word, with a trailing colon removed, names the product. For
        // example, 'Informe o diretório da JD.SQL: ' ends in a space, so Split gives a last
        // element of ""; [^2] is then 'JD.SQL:', which becomes 'JD.SQL'.
        Assert.Equal(["WebAppAcessoCartao", "WebAppFrontCartao", "BPOServicos", "UDLs", "JD.SQL"],
            cenario.Entrada.Perguntas.Select(p => p.Split(' ')[^2].TrimEnd(':')));
        // DiretorioJDSQL was set to null above, so the answer to its prompt is written back into
        // the environment.
        Assert.Equal(cenario.Pasta("x"), cenario.Ambiente.DiretorioJDSQL);
    }
}
