/*
 * Tests DoctorService in two ways: its scan of the current environment, and its validation of a
 * settings file for the BPO services. Every test builds the service from the scenario's settings,
 * input and logger. The scan test reads its result from the warning lines in the log. The
 * validation tests write a JSON file into the scenario folder and compare the returned Valido flag
 * and the ordered error list.
 */
using IXTEREN.Lib.Gmud.Services;
using JD.Clientes;

namespace IXTEREN.Lib.Gmud.Tests;

public class DoctorTests
{
    private static DoctorService Doctor(Cenario cenario) => new(cenario.AppSettings, cenario.Entrada, cenario.Log.De<DoctorService>());

    [Fact]
    public void Escanear_AvisaOQueFaltaParaOsProdutosDoCliente()
    {
        using var cenario = new Cenario(Sigla.Clientes.J17DIFERENCIADO);
        (cenario.Ambiente.DiretorioJDSQL, cenario.Ambiente.NomeServicoBPOServicos) = (null, null);
        cenario.Ambiente.DiretorioWebAppFrontCartao = cenario.Raiz;
        // Made before the environment is chosen, as a caller may make it.
        cenario.AppSettings.Ambientes.Atual = new();
        var doctor = Doctor(cenario);
        // The doctor was made while Atual was empty and is pointed at the real environment
        // afterwards. Correct warnings therefore show that Escanear reads Atual when it runs.
        cenario.AppSettings.Ambientes.Atual = cenario.Ambiente;

        doctor.Escanear();

        Assert.Contains("Information: Cliente: J17DIFERENCIADO", cenario.Log.Mensagens);
        // Each warning names one setting that is not set. The front card folder was given the
        // root, so it is absent from the list, while both settings set to null above appear.
        Assert.Equal(["DiretorioWebAppAcessoCartao", "DiretorioWebAppBackCartao", "DiretorioBPOServicos", "NomeServicoBPOServicos", "DiretorioUDLs", "DiretorioJDSQL"],
            cenario.Log.Mensagens.Where(m => m.StartsWith("Warning:")).Select(m => m["Warning: ".Length..].Replace(" não configurado.", "")));
    }

    [Theory]
    [InlineData("<sem caminho>", "Necessário informar o caminho do arquivo de configuração.")]
    [InlineData("<sem arquivo>", "Caminho do diretório não existe.")]
    [InlineData("", "Arquivo de configuração não possui nenhum conteúdo.")]
    [InlineData("{", "Unexpected end")]
    [InlineData("null", "Impossível de carregar arquivo de configuração: Json inválido.")]
    [InlineData("{}", "Caminho das UDLS não informado.", "Propriedade 'Produto' deve ter um valor inteiro válido")]
    [InlineData("{\"DiretorioUdls\": \"{RAIZ}/nao-existe\", \"Produto\": 3}", "Caminho das UDLS inválido.", "Propriedade 'Produto' deve ter um valor inteiro válido")]
    [InlineData("{\"DiretorioUdls\": \"{RAIZ}\", \"Produto\": 2}")]
    public void ValidarConfigBpoServicos_ApontaCadaErro(string conteudo, params string[] erros)
    {
        using var cenario = new Cenario(Sigla.Clientes.J17DIFERENCIADO);
        // '<sem caminho>' selects an empty path. '<sem arquivo>' selects a path whose file is
        // never written. Any other value is written as the file's contents.
        var caminho = conteudo == "<sem caminho>" ? "" : cenario.Pasta("appsettings.json");
        if (!conteudo.StartsWith('<'))
            File.WriteAllText(caminho, conteudo.Replace("{RAIZ}", cenario.Raiz.Replace("\\", "\\\\")));

        var resultado = Doctor(cenario).ValidarConfigBpoServicos(caminho);

        Assert.Equal(erros.Length == 0, resultado.Valido);
        Assert.Equal(erros.Length, resultado.Erros.Count);
        // Errors are matched in order by prefix. For example, the '{' row passes whenever the
        // parser's message begins with 'Unexpected end'. A row with no expected errors requires a
        // valid result with an empty list.
        Assert.All(erros.Zip(resultado.Erros), par => Assert.StartsWith(par.First, par.Second));
    }

    [Fact]
    public void ValidarConfigBpoServicos_MesmaInstancia_NaoGuardaOResultadoAnterior()
    {
        using var cenario = new Cenario(Sigla.Clientes.J17DIFERENCIADO);
        File.WriteAllText(cenario.Pasta("appsettings.json"), $"{{\"DiretorioUdls\": \"{cenario.Raiz.Replace("\\", "\\\\")}\", \"Produto\": 1}}");
        var doctor = Doctor(cenario);

        // A failing call is made first, then a valid one on the same instance. The second result
        // must not carry errors from the first.
        Assert.False(doctor.ValidarConfigBpoServicos(cenario.Pasta("nao-existe.json")).Valido);
        var resultado = doctor.ValidarConfigBpoServicos(cenario.Pasta("appsettings.json"));

        Assert.True(resultado.Valido);
        Assert.Empty(resultado.Erros);
    }
}
