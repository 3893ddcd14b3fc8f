/*
 * Holds one environment as read from appsettings.json: its licence, users, database source and
 * service name, and for each web app or API a folder and an IIS pool name. Most values are
 * nullable strings, so a key missing from the file stays null after deserialization. The two GMUD
 * folders are computed from DiretorioGMUD, and IsWindows lets callers reach Windows-only APIs
 * without analyzer warnings.
 */
using System.Runtime.Versioning;
using JD.Clientes;

namespace IXTEREN.Lib.Gmud.Models;

/// <summary>
/// Um ambiente configurado no appsettings.json: licença, usuários, diretórios e pools dos produtos.
/// </summary>
public class Ambiente
{
    public string? Nome { get; set; }
    public string Licença { get; set; } = string.Empty;

    /// <summary>
    /// Definida a partir da licença quando o ambiente passa a ser o atual.
    /// </summary>
    public Sigla.Clientes SiglaCliente { get; set; }
    public bool UsarNovoAcesso { get; set; }
    public string? UsuarioDB { get; set; }
    /// <summary>
    /// DirectoryManager grants this user modify rights on folders, and IisManager sets it as the
    /// identity of the pools it creates. The empty default therefore reaches both when the key is
    /// absent.
    /// </summary>
    public string UsuarioAplicacoes { get; set; } = string.Empty;
    public string? DBSource { get; set; }
    public string? NomeServicoBPOServicos { get; set; }

    public string? DiretorioWebAppAcessoCartao { get; set; }
    public string? DiretorioWebAppFrontCartao { get; set; }
    public string? DiretorioWebAppBackCartao { get; set; }
    public string? DiretorioWebAppAcessoConsig { get; set; }
    public string? DiretorioWebAppFrontConsig { get; set; }
    public string? DiretorioWebAppBackConsig { get; set; }
    public string? DiretorioWebApiConsig { get; set; }
    public string? DiretorioWebAppAcessoFGTS { get; set; }
    public string? DiretorioWebAppFrontFGTS { get; set; }
    public string? DiretorioWebAppBackFGTS { get; set; }
    public string? DiretorioWebAppComissoes { get; set; }
    public string? DiretorioWebAppContabil { get; set; }
    public string? DiretorioWebAppMenu { get; set; }
    public string? DiretorioWebApiQiTech { get; set; }
    public string? DiretorioWebApiJWT { get; set; }
    public string? DiretorioWebApiRela { get; set; }
    public string? DiretorioBPOServicos { get; set; }
    public string? DiretorioUDLs { get; set; }
    public string? DiretorioJDSQL { get; set; }
    public string? DiretorioGED { get; set; }
    public string? DiretorioArquivosProcessamento { get; set; }
    public string? DiretorioGMUD { get; set; }

    /// <summary>
    /// Pacotes recebidos e backups ficam em pastas dentro do diretório de GMUDs.
    /// </summary>
    public string DiretorioGMUD_Entregas => Path.Combine(DiretorioGMUD ?? string.Empty, "Entregas");
    /// <summary>
    /// Like Entregas, this is computed on each read and never stored. DiretorioGMUD "D:\GMUD" gives
    /// "D:\GMUD\Backup", while a null DiretorioGMUD gives the relative path "Backup", which
    /// resolves against the current directory.
    /// </summary>
    public string DiretorioGMUD_Backup => Path.Combine(DiretorioGMUD ?? string.Empty, "Backup");

    /// <summary>
    /// IisManager's pool methods receive these names and escape single quotes before putting them
    /// into scripts.
    /// </summary>
    public string? PoolWebAppAcessoCartao { get; set; }
    public string? PoolWebAppFrontCartao { get; set; }
    public string? PoolWebAppBackCartao { get; set; }
    public string? PoolWebAppAcessoConsig { get; set; }
    public string? PoolWebAppFrontConsig { get; set; }
    public string? PoolWebAppBackConsig { get; set; }
    public string? PoolWebApiConsig { get; set; }
    public string? PoolWebAppAcessoFGTS { get; set; }
    public string? PoolWebAppFrontFGTS { get; set; }
    public string? PoolWebAppBackFGTS { get; set; }
    public string? PoolWebAppComissoes { get; set; }
    public string? PoolWebAppContabil { get; set; }
    public string? PoolWebAppMenu { get; set; }
    public string? PoolWebApiQiTech { get; set; }
    public string? PoolWebApiJWT { get; set; }
    public string? PoolWebApiRela { get; set; }

    /// <summary>
    /// The attribute tells the platform compatibility analyzer that code guarded by a true result
    /// runs on Windows. DirectoryManager can then call GetAccessControl and SetAccessControl after
    /// this check without a warning.
    /// </summary>
    [SupportedOSPlatformGuard("windows")]
    public static bool IsWindows()
    {
        return OperatingSystem.IsWindows();
    }
}
