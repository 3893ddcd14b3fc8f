/*
 * Options for ConfigService.Setup; the example caller turns on Setup, CriarPool and
 * InstalarPreRequisitos.
 */
namespace IXTEREN.Lib.Gmud.Models;

public class ConfigOptions : IConfigOptions
{
    public bool Setup { get; set; }
    public bool CriarPool { get; set; }
    public bool InstalarPreRequisitos { get; set; }
    public string? Ambiente { get; set; }
    public IEnumerable<string> Produtos { get; set; } = [];
}
