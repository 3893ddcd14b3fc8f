using Newtonsoft.Json;

namespace IXTEREN.Lib.Gmud.Models;

/// <summary>
/// Configurações carregadas do appsettings.json: os ambientes e o ambiente atual.
/// </summary>
public class AppSettings
{
    private string _caminho = string.Empty;

    public Ambientes Ambientes { get; set; } = new();

    public Ambiente AmbienteAtual => Ambientes.Atual;

    /// <summary>
    /// Carrega as configurações do arquivo informado.
    /// </summary>
    public static AppSettings Carregar(string caminho)
    {
        var appSettings = JsonConvert.DeserializeObject<AppSettings>(File.ReadAllText(caminho))
            ?? throw new InvalidDataException($"Arquivo de configuração vazio: {caminho}");
        appSettings._caminho = Path.GetFullPath(caminho);
        return appSettings;
    }

    /// <summary>
    /// Caminho do arquivo de onde as configurações foram carregadas.
    /// </summary>
    public string GetPath()
    {
        return _caminho;
    }
}
