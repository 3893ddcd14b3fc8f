/*
 * Exercises the Windows-facing managers: the service manager, the IIS pool manager, the PowerShell
 * feature installer and RobocopyHelper. Each test acts through the scenario's objects, then reads
 * state back in three ways: PowerShell queries through cenario.Ler, pool settings through
 * cenario.Pool, and outcomes from the captured log.
 */
using IXTEREN.Lib.Gmud.Helpers;
using JD.Clientes;
using JD.Util.Helpers;

namespace IXTEREN.Lib.Gmud.Tests;

/// <summary>
/// The managers that drive Windows, as they run through the stand-ins in stubs/.
/// </summary>
public class HostWindowsTests
{
    [Fact]
    public void WindowsServiceManager_CriaUmaVez_ParaEIniciaOServico()
    {
        using var cenario = new Cenario(Sigla.Clientes.J17DIFERENCIADO);

        cenario.Servicos.CreateService("BPO.Servicos", "BPO", "Serviços", "/Program Files/BPO/BPO.Servicos.exe", "userbks_app", "senha".ToSecureString());
        // A second create with the same name but a different path and user leaves the service as
        // the first call made it. The path and user checked below are the first call's.
        cenario.Servicos.CreateService("BPO.Servicos", "BPO", "Serviços", "/bpo/b/BPO.Servicos.exe", "outro", "senha".ToSecureString());
        Assert.True(cenario.Servicos.ServiceExists("BPO.Servicos"));
        Assert.Equal("\"/Program Files/BPO/BPO.Servicos.exe\" userbks_app", cenario.Ler("$s = Get-Service -Name 'BPO.Servicos'; \"$($s.BinaryPathName) $($s.UserName)\""));

        cenario.Servicos.StartService("BPO.Servicos");
        Assert.Equal("Running", cenario.Ler("(Get-Service -Name 'BPO.Servicos').Status"));
        cenario.Servicos.StopService("BPO.Servicos");
        Assert.Equal("Stopped", cenario.Ler("(Get-Service -Name 'BPO.Servicos').Status"));
        Assert.Contains("Information: Serviço 'BPO.Servicos' parado com sucesso.", cenario.Log.Mensagens);
        // Starting a service that doesn't exist logs no success line.
        Assert.False(cenario.Servicos.ServiceExists("Outro.Servico"));
        cenario.Servicos.StartService("Outro.Servico");
        Assert.DoesNotContain(cenario.Log.Mensagens, m => m.Contains("'Outro.Servico' iniciado com sucesso"));
    }

    [Fact]
    public void IisManager_CriaPoolUmaVezSobOUsuarioDaAplicacao_ParaEInicia()
    {
        using var cenario = new Cenario(Sigla.Clientes.J17DIFERENCIADO);
        cenario.Entrada = new Respostas(p => "senha-app");

        cenario.Iis.CreatePool("PoolAcessoCartao", true);
        cenario.Iis.CreatePool("PoolAcessoCartao");
        cenario.Iis.CreatePool("PoolFrontCartao");
        // Across the three create calls only one prompt is recorded, and the repeated name creates
        // nothing new.
        Assert.Single(cenario.Entrada.Perguntas);
        var acesso = cenario.Pool("PoolAcessoCartao");
        // The pool created with true has an empty managedRuntimeVersion and runs under
        // userbks_app. The pool created without it gets v4.0.
        Assert.Equal(("", "userbks_app"), ((string?)acesso["managedRuntimeVersion"], (string?)acesso["processModel"]!["userName"]));
        Assert.Equal("v4.0", (string?)cenario.Pool("PoolFrontCartao")["managedRuntimeVersion"]);

        cenario.Iis.StopPool("PoolAcessoCartao");
        Assert.Equal("Stopped", cenario.Ler("(Get-WebAppPoolState -Name 'PoolAcessoCartao').Value"));
        cenario.Iis.StartPool("PoolAcessoCartao");
        Assert.Equal("Started", cenario.Ler("(Get-WebAppPoolState -Name 'PoolAcessoCartao').Value"));

        // An unknown option makes the feature install fail, so no success line is logged.
        cenario.PowerShell.InstallWindowsFeature("Web-Server", "-OpcaoInexistente");
        Assert.DoesNotContain(cenario.Log.Mensagens, m => m.Contains("Successfully installed"));
    }

    [Fact]
    public void RobocopyHelper_CopiaAArvoreSemOQueXFeXDNomeiam()
    {
        using var cenario = new Cenario(Sigla.Clientes.J17DIFERENCIADO);
        // Three files in this tree match the exclusions: NLog.config through /XF, and the files
        // inside the top-level Documentos and the nested bin/Documentos folders through /XD.
        foreach (var arquivo in new[] { "bin/App.dll", "NLog.config", "Documentos/manual.pdf", "bin/Documentos/x.txt", "Web.config" })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(cenario.Pasta("origem"), arquivo))!);
            File.WriteAllText(Path.Combine(cenario.Pasta("origem"), arquivo), arquivo);
        }

        // In robocopy, /E copies subfolders, including empty ones. /XO skips files older than the
        // ones already at the destination, and /Z copies in restartable mode.
        RobocopyHelper.Run(cenario.Pasta("origem"), cenario.Pasta("destino"), "/E /XO /Z /XD \"Documentos\" /XF NLog.config", cenario.Log.De<HostWindowsTests>());

        // Paths are made relative, use forward slashes and are sorted ordinally, so the result
        // doesn't depend on enumeration order or separator. Ordinal order puts 'Web.config' before
        // 'bin/App.dll' because uppercase sorts first.
        var copiados = Directory.EnumerateFiles(cenario.Pasta("destino"), "*", SearchOption.AllDirectories)
            .Select(f => Path.GetRelativePath(cenario.Pasta("destino"), f).Replace('\\', '/')).Order(StringComparer.Ordinal);
        Assert.Equal(["Web.config", "bin/App.dll"], copiados);
    }
}
