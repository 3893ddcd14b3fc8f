namespace IXTEREN.Lib.Gmud.Models;

/// <summary>
/// Resultado da validação de um arquivo de configuração: válido ou não, com os erros encontrados.
/// </summary>
public class AppSettingsConfigInfo
{
    public bool Valido { get; private set; } = true;

    public List<string> Erros { get; } = [];

    public void SetInvalido(string motivo)
    {
        Valido = false;
        Erros.Add(motivo);
    }

    public void AddError(string erro)
    {
        SetInvalido(erro);
    }
}
