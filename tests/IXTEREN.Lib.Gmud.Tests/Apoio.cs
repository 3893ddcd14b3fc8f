using IXTEREN.Lib.Gmud.Interfaces;
using IXTEREN.Lib.Gmud.Managers;
using IXTEREN.Lib.Gmud.Models;
using JD.Clientes;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

// Sigla.Cliente is global state, and the stand-ins' state folder is set per test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXTEREN.Lib.Gmud.Tests;

/// <summary>
/// Every message written by the loggers it makes, in order.
/// </summary>
public sealed class Log
{
    public List<string> Mensagens { get; } = [];

    public ILogger<T> De<T>() => new Coletor<T>(Mensagens);

    public int Indice(string trecho) => Mensagens.FindIndex(m => m.Contains(trecho));

    private sealed class Coletor<T>(List<string> mensagens) : ILogger<T>
    {
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
        public bool IsEnabled(LogLevel logLevel) => true;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            lock (mensagens) mensagens.Add($"{logLevel}: {formatter(state, exception)}");
        }
    }
}

/// <summary>
/// Answers each prompt through the given function and keeps the prompts asked.
/// </summary>
public sealed class Respostas(Func<string, string> responder) : IUserInputService
{
    public List<string> Perguntas { get; } = [];

    private string Responder(string prompt)
    {
        Perguntas.Add(prompt);
        return responder(prompt);
    }

    /// <summary>
    /// The answer of the first text the prompt contains; any other prompt fails the test.
    /// </summary>
    public static Respostas Para(params (string Trecho, string Resposta)[] respostas) =>
        new(prompt => respostas.First(r => prompt.Contains(r.Trecho)).Resposta);

    public string GetInput(string prompt) => Responder(prompt);
    public string GetValidPath(string prompt) => Responder(prompt);
    public string GetRequiredInput(string prompt) => Responder(prompt);
    public string GetMaskedInput(string prompt, bool required = true, char mask = '*') => Responder(prompt);
}

/// <summary>
/// One environment of a client in a temporary folder, made current as SetAmbienteAtual would
/// after the licence check, with the managers joined as the library's caller joins them.
/// </summary>
public sealed class Cenario : IDisposable
{
    public static readonly string Stubs = Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "..", "stubs");

    public string Raiz { get; } = Directory.CreateTempSubdirectory("ixteren-").FullName;
    public Log Log { get; } = new();
    public AppSettings AppSettings { get; } = new();
    public Ambiente Ambiente { get; }
    public Respostas Entrada { get; set; } = new(p => throw new InvalidOperationException("Pergunta inesperada: " + p));

    private PowerShellManager? _powerShell;
    private UserManager? _usuarios;
    private IisManager? _iis;
    private PackageManager? _pacotes;

    /// <summary>
    /// Serves the packages that DownloadManager asks for.
    /// </summary>
    public Servidor Servidor { get; } = new();

    public Cenario(Sigla.Clientes cliente)
    {
        Environment.SetEnvironmentVariable("IXTEREN_STUB_ESTADO", Pasta("estado-windows"));
        Ambiente = new Ambiente
        {
            Nome = "HML",
            SiglaCliente = cliente,
            UsuarioAplicacoes = "userbks_app",
            NomeServicoBPOServicos = "BPO.Servicos",
            DiretorioJDSQL = Path.Combine(Stubs, "jdsql"),
            DiretorioGMUD = Pasta("gmud")
        };
        AppSettings.Ambientes.Add(Ambiente);
        AppSettings.Ambientes.Atual = Ambiente;
        Sigla.DefineCliente(cliente);
    }

    public string Pasta(string nome) => Path.Combine(Raiz, nome);

    public PowerShellManager PowerShell => _powerShell ??= new(Log.De<PowerShellManager>());
    public UserManager Usuarios => _usuarios ??= new(AppSettings, new Respostas(p => Entrada.GetMaskedInput(p)), Log.De<UserManager>());
    public IisManager Iis => _iis ??= new(AppSettings, Usuarios, PowerShell, Log.De<IisManager>());
    public WindowsServiceManager Servicos => new(Log.De<WindowsServiceManager>(), PowerShell);
    public PackageManager Pacotes => _pacotes ??= new(Log.De<PackageManager>(), AppSettings,
        new DownloadManager(new HttpClient(Servidor), Log.De<DownloadManager>()), Iis, PowerShell);

    /// <summary>
    /// A value read back through PowerShell, as the project's own scripts see it.
    /// </summary>
    public string? Ler(string script) => PowerShell.ExecuteScript(script).FirstOrDefault()?.ToString();

    /// <summary>
    /// A pool as the WebAdministration stand-in keeps it.
    /// </summary>
    public JObject Pool(string nome) => JObject.Parse(File.ReadAllText(Path.Combine(Pasta("estado-windows"), "pools", nome + ".json")));

    public void Dispose()
    {
        _powerShell?.Dispose();
        Directory.Delete(Raiz, true);
    }
}

/// <summary>
/// Answers each request with the bytes kept for its URL, or 404.
/// </summary>
public sealed class Servidor : HttpMessageHandler
{
    public Dictionary<string, byte[]> Arquivos { get; } = [];
    public int Pedidos { get; private set; }

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        Pedidos++;
        return Task.FromResult(Arquivos.TryGetValue(request.RequestUri!.ToString(), out var bytes)
            ? new HttpResponseMessage(System.Net.HttpStatusCode.OK) { Content = new ByteArrayContent(bytes) }
            : new HttpResponseMessage(System.Net.HttpStatusCode.NotFound));
    }
}

public sealed record Opcoes(string Path) : IGmudOptions
{
    public string? Ambiente { get; init; }
    public bool? RecyclePool { get; init; }
    public bool? RestartPool { get; init; }
    public bool? Backup { get; init; }
    public bool? SobrescreverDownload { get; init; }
    public ProdutoIXTEREN? EProdutoIXTEREN { get; init; }
}
