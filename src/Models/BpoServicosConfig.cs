/*
 * Maps the BPO.Servicos appsettings.json. The text keys default to empty, so an absent key reads
 * as "", and Produto stays null when absent.
 */
namespace IXTEREN.Lib.Gmud.Models;

/// <summary>
/// O appsettings.json do BPO.Servicos.
/// </summary>
public class BpoServicosConfig : IAppSettings
{
    public string DiretorioUdls { get; set; } = string.Empty;
    public string DiretorioProcessamentoArquivos { get; set; } = string.Empty;
    public string DiretorioLog { get; set; } = string.Empty;
    public string DiretorioLogProcessamento { get; set; } = string.Empty;
    public int? Produto { get; set; }
    public string GravaLog { get; set; } = string.Empty;
    public string GravaLogProcessamento { get; set; } = string.Empty;
}
