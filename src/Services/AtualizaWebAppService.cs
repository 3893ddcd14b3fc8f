/*
 * Declares an internal service type that has only an empty constructor.
 */
namespace IXTEREN.Lib.Gmud.Services
{
    internal class AtualizaWebAppService
    {
        public AtualizaWebAppService()
        {
        }
    }
}
