/*
 * Checks, case by case, that PathValidator accepts or rejects package names given as a URL, a
 * directory name or a zip file path, comparing only its boolean result with the expected one.
 */
using IXTEREN.Lib.Gmud.Validators;

namespace IXTEREN.Lib.Gmud.Tests;

public class PathValidatorTests
{
    /// <summary>
    /// Host and path prefix shared by the URL cases; the case with another host expects rejection.
    /// </summary>
    private const string Base = "https://sistema.entregas.example/Entregas/";

    /// <summary>
    /// Expected results show environment suffix, folder name, letter case and a four-part version
    /// all matter.
    /// </summary>
    [Theory]
    [InlineData("url", Base + "Lanlalor/WebAppFrontCartao-1.0.0.0-HML.zip", true)]
    [InlineData("url", Base + "Lanlalor/WebAppFrontCartao-1.0.0.0-DEV.zip", false)]
    [InlineData("url", Base + "J17CARTAO/WebAppFrontCartao-1.0.0.0-HML.zip", false)]
    [InlineData("url", Base + "XPTO/WebAppFrontCartao-1.0.0.0-HML.zip", false)]
    [InlineData("url", "https://outro.example/Entregas/Lanlalor/WebAppFrontCartao-1.0.0.0-HML.zip", false)]
    [InlineData("dir", "WebAppFrontCartao-J17CARTAO-v1.0.0.0-PRD", true)]
    [InlineData("dir", "WebAppFrontCartao-J17DIFERENCIADO-v1.0.0.0-rc", false)]
    [InlineData("dir", "WebAppFrontCartao-XPTO-v1.0.0.0-HML", false)]
    [InlineData("zip", "/entregas/WebAppFrontCartao-1.0.0.0-HML.zip", true)]
    [InlineData("zip", "/entregas/WebAppFrontCartao-1.0.0.0-hml.zip", false)]
    [InlineData("zip", "/entregas/WebAppFrontCartao-1.0.0-HML.zip", false)]
    public void Valida_NomesDePacote(string tipo, string nome, bool valido)
    {
        // Any type other than "url" or "dir" falls through to ValidateFile; every out value is
        // discarded.
        var resultado = tipo switch
        {
            "url" => PathValidator.ValidateUrl(nome, out _, out _, out _, out _),
            "dir" => PathValidator.ValidateDirectory(nome, out _, out _, out _, out _),
            _ => PathValidator.ValidateFile(nome, out _, out _, out _)
        };

        Assert.Equal(valido, resultado);
    }
}
