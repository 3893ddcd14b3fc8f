/*
 * Contract whose ValidarConfigBpoServicos maps a path to AppSettingsConfigInfo; Escanear's path
 * defaults to empty.
 */
using IXTEREN.Lib.Gmud.Models;

namespace IXTEREN.Lib.Gmud.Services
{
    public interface IDoctorService
    {
        AppSettingsConfigInfo ValidarConfigBpoServicos(string path);
        void ValidarConfiguracaoAmbiente();
        void Escanear(string path = "");
    }
}
