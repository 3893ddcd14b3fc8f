namespace IXTEREN.Lib.Gmud.Models
{
    /// <summary>
    /// Representa as configurações necessárias para a implantação.
    /// </summary>
    public interface IAppSettings
    {
        string DiretorioUdls { get; }
        string DiretorioProcessamentoArquivos { get; }
        string DiretorioLog { get; }
        string DiretorioLogProcessamento { get; }
        /// <summary>
        /// Nullable, so a missing product setting is represented by null rather than zero.
        /// </summary>
        int? Produto { get; }
        string GravaLog { get; }
        string GravaLogProcessamento { get; }

    }
}
