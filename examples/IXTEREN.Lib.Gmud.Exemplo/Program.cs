// The library's caller, in short: loads the settings, answers prompts on the console, joins the
// library's classes and runs one verb: setup | install <pasta|zip|url> | doctor | validar <appsettings.json>.
// The folders of appsettings.json lie under IXTEREN_RAIZ (default: <temp>/ixteren-exemplo).
using IXTEREN.Lib.Gmud.Interfaces;
using IXTEREN.Lib.Gmud.Managers;
using IXTEREN.Lib.Gmud.Models;
using IXTEREN.Lib.Gmud.Services;
using Microsoft.Extensions.Logging;

// Exits with 2 and the usage text unless the first argument is one of the four verbs; install and
// validar also need a second argument. So "install" alone gives 2, while "doctor extra" still runs
// doctor.
if (args.Length == 0 || args[0] is not ("setup" or "install" or "doctor" or "validar") || (args[0] is "install" or "validar" && args.Length < 2))
{
    Console.WriteLine("Uso: setup | install <pasta|zip|url> | doctor | validar <appsettings.json do BPO.Servicos>");
    return 2;
}

var raiz = Environment.GetEnvironmentVariable("IXTEREN_RAIZ") ?? Path.Combine(Path.GetTempPath(), "ixteren-exemplo");
Environment.SetEnvironmentVariable("IXTEREN_RAIZ", Directory.CreateDirectory(raiz).FullName);
var configuracao = Path.Combine(raiz, "appsettings.json");
File.WriteAllText(configuracao, Environment.ExpandEnvironmentVariables(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"))));
var appSettings = AppSettings.Carregar(configuracao);

using var logs = LoggerFactory.Create(b => b.AddSimpleConsole(o => o.SingleLine = true).SetMinimumLevel(LogLevel.Information));
var entrada = new EntradaConsole();

// validar returns before the licence check and before any manager is built, so it works even when
// the licence is invalid. It exits with 0 when valid and 1 when invalid, and prints each error on
// its own line.
if (args[0] == "validar")
{
    var resultado = new DoctorService(appSettings, entrada, logs.CreateLogger<DoctorService>()).ValidarConfigBpoServicos(args[1]);
    Console.WriteLine(resultado.Valido ? "Configuração válida." : "Configuração inválida:");
    resultado.Erros.ForEach(erro => Console.WriteLine(" - " + erro));
    return resultado.Valido ? 0 : 1;
}

try
{
    // The environment is chosen, through its licence, before the services that read it are created.
    appSettings.Ambientes.SetAmbienteAtual();
}
catch (Exception ex)
{
    // A bad licence stops the run with 1, naming the settings copy, before any manager is built.
    Console.WriteLine($"Licença do ambiente inválida ({appSettings.GetPath()}): {ex.Message}");
    return 1;
}

// One PowerShellManager is shared by every manager. IisManager's constructor already imports the
// WebAdministration module through it, and IisManager uses the UserManager to read the application
// user's password when it creates pools.
var powerShell = new PowerShellManager(logs.CreateLogger<PowerShellManager>());
var usuarios = new UserManager(appSettings, entrada, logs.CreateLogger<UserManager>());
var iis = new IisManager(appSettings, usuarios, powerShell, logs.CreateLogger<IisManager>());
var servicos = new WindowsServiceManager(logs.CreateLogger<WindowsServiceManager>(), powerShell);
var download = new DownloadManager(new HttpClient(), logs.CreateLogger<DownloadManager>());
var doctor = new DoctorService(appSettings, entrada, logs.CreateLogger<DoctorService>());

switch (args[0])
{
    case "setup":
        // Ambiente and Produtos keep their defaults, null and empty.
        new ConfigService(appSettings, usuarios, new DirectoryManager(appSettings, logs.CreateLogger<DirectoryManager>()), iis, servicos,
            download, powerShell, entrada, doctor, logs.CreateLogger<ConfigService>()).Setup(new ConfigOptions { Setup = true, CriarPool = true, InstalarPreRequisitos = true });
        break;
    case "install":
        var pacotes = new PackageManager(logs.CreateLogger<PackageManager>(), appSettings, download, iis, powerShell);
        var gmud = new GmudService(appSettings, iis, servicos, entrada, doctor, logs.CreateLogger<GmudService>(), download, pacotes);
        Console.WriteLine(await gmud.InstallAsync(new OpcoesInstalacao(args[1])) ? "Pacote instalado." : "Pacote não instalado.");
        break;
    default:
        doctor.Escanear();
        break;
}

powerShell.Dispose();
return 0;

/// <summary>
/// Installs from the path given on the command line with pool recycle and restart, backup and
/// download overwrite all on, and no environment or product chosen.
/// </summary>
record OpcoesInstalacao(string Path) : IGmudOptions
{
    public string? Ambiente => null;
    public bool? RecyclePool => true;
    public bool? RestartPool => true;
    public bool? Backup => true;
    public bool? SobrescreverDownload => true;
    public JD.ProdutoIXTEREN? EProdutoIXTEREN => null;
}

class EntradaConsole : IUserInputService
{
    public string GetInput(string prompt)
    {
        Console.Write(prompt);
        // End of input gives an empty string instead of null.
        return Console.ReadLine() ?? string.Empty;
    }

    public string GetRequiredInput(string prompt)
    {
        string texto;
        while (string.IsNullOrWhiteSpace(texto = GetInput(prompt))) { }
        return texto;
    }

    public string GetValidPath(string prompt)
    {
        string caminho;
        // A relative or drive-relative answer such as dados or C:dados is rejected and asked
        // again, while C:\dados passes on Windows.
        while (!Path.IsPathFullyQualified(caminho = GetRequiredInput(prompt)))
            Console.WriteLine("Caminho inválido: informe um caminho completo.");
        return caminho;
    }

    public string GetMaskedInput(string prompt, bool required = true, char mask = '*')
    {
        Console.Write(prompt);
        var texto = new System.Text.StringBuilder();
        // Keys are read without echo, and Enter ends input only once something has been typed when
        // required is true. Typing a, b, Backspace, c, Enter returns "ac" and leaves ** on screen:
        // Backspace erases the last mask with "\b \b", and other control keys are ignored.
        for (var tecla = Console.ReadKey(true); tecla.Key != ConsoleKey.Enter || (required && texto.Length == 0); tecla = Console.ReadKey(true))
        {
            if (tecla.Key == ConsoleKey.Backspace && texto.Length > 0)
            {
                texto.Length--;
                Console.Write("\b \b");
            }
            else if (!char.IsControl(tecla.KeyChar))
            {
                texto.Append(tecla.KeyChar);
                Console.Write(mask);
            }
        }

        // Enter was not echoed, so the line break is written here.
        Console.WriteLine();
        return texto.ToString();
    }
}
