/*
 * Contract taking IConfigOptions for setup, plus a parameterless product configuration step.
 */
using IXTEREN.Lib.Gmud.Models;

namespace IXTEREN.Lib.Gmud.Services
{
    public interface IConfigService
    {

        void Setup(IConfigOptions configOptions);
        void ConfigurarProdutos();
    }
}
