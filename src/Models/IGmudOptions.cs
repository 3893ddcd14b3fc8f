namespace IXTEREN.Lib.Gmud.Models;

/// <summary>
/// Opções de instalação de um pacote: pasta, zip ou URL, ambiente e ações de pool e backup.
/// </summary>
public interface IGmudOptions
{
    string Path { get; }
    string? Ambiente { get; }
    bool? RecyclePool { get; }
    bool? RestartPool { get; }
    bool? Backup { get; }
    bool? SobrescreverDownload { get; }

    /// <summary>
    /// BackOffice a instalar quando o cliente possui mais de um.
    /// </summary>
    ProdutoIXTEREN? EProdutoIXTEREN { get; }
}
