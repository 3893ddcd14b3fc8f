/*
 * Read-only options passed to IConfigService.Setup: three flags, an optional environment and
 * product names.
 */
namespace IXTEREN.Lib.Gmud.Models
{
    public interface IConfigOptions
    {

        bool Setup { get; }
        bool CriarPool { get; }
        bool InstalarPreRequisitos { get; }
        string? Ambiente { get; }
        IEnumerable<string> Produtos { get; }

    }
}
