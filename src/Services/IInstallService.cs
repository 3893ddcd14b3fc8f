/*
 * Asynchronous install contract taking IGmudOptions and reporting a Boolean result.
 */
using IXTEREN.Lib.Gmud.Models;

namespace IXTEREN.Lib.Gmud.Services
{
    public interface IInstallService
    {
        Task<bool> InstallAsync(IGmudOptions installOptions);
    }
}
