/*
 * Tests licence handling in three parts. TokenService signs tokens that carry a client name and
 * expiry, then validates them. An environment whose licence can't be read is refused when it is
 * chosen. Licence client names map to Sigla.Clientes values, some through names that differ from
 * the enum names.
 */
using IXTEREN.Lib.Gmud.Helpers;
using IXTEREN.Lib.Gmud.Models;
using IXTEREN.Lib.Gmud.Services;
using JD.Clientes;
using Microsoft.IdentityModel.Tokens;

namespace IXTEREN.Lib.Gmud.Tests;

/// <summary>
/// The licence job. The tokens made here go to TokenService alone, never to an environment.
/// </summary>
public class LicencaTests
{
    /// <summary>
    /// One TokenService per test instance, used both to make tokens and to check them.
    /// </summary>
    private readonly TokenService _tokenService = new();

    private string Token(string nome, DateTime expiracao) =>
        _tokenService.GenerateToken(new TokenService.ClientInfo { Nome = nome, DataExpiracao = expiracao });

    [Fact]
    public void ValidateLicenca_LeOProprioToken()
    {
        var cliente = _tokenService.ValidateLicenca(Token("J17CARTAO", DateTime.UtcNow.AddDays(1)));

        Assert.Equal("J17CARTAO", cliente.Nome);
    }

    [Fact]
    public void ValidateLicenca_RecusaTokenAlteradoEExpirado()
    {
        // The token splits on dots into header, payload and signature. Rewriting the client name
        // in the decoded payload keeps the old signature, so validation must throw a
        // SecurityTokenException or a subtype.
        var partes = Token("J17CARTAO", DateTime.UtcNow.AddDays(1)).Split('.');
        partes[1] = Base64UrlEncoder.Encode(Base64UrlEncoder.Decode(partes[1]).Replace("J17CARTAO", "Lanlalor"));

        Assert.ThrowsAny<SecurityTokenException>(() => _tokenService.ValidateLicenca(string.Join('.', partes)));
        // A token that expired a day ago gives the specific expiry exception.
        Assert.Throws<SecurityTokenExpiredException>(() => _tokenService.ValidateLicenca(Token("J17CARTAO", DateTime.UtcNow.AddDays(-1))));
    }

    [Fact]
    public void SetAmbienteAtual_ComLicencaInvalida_Lanca()
    {
        var ambientes = new Ambientes { new Ambiente { Nome = "HML", Licença = "licenca-invalida" } };

        // Choosing the environment validates its licence and throws. DefineSiglaCliente on the
        // same string throws as well.
        Assert.ThrowsAny<ArgumentException>(() => ambientes.SetAmbienteAtual("HML"));
        Assert.ThrowsAny<ArgumentException>(() => "licenca-invalida".DefineSiglaCliente());
    }

    [Theory]
    [InlineData("J17CARTAO", Sigla.Clientes.J17DIFERENCIADO)]
    [InlineData("J17FGTS", Sigla.Clientes.J17FGTS_INSS)]
    [InlineData("J17CONSIG", Sigla.Clientes.J17INSS)]
    [InlineData("Lanlalor", Sigla.Clientes.Lanlalor)]
    public void TryParseCliente_AceitaNomesEApelidosDaLicenca(string nome, Sigla.Clientes esperado)
    {
        // The first three rows map licence names to differently named enum values; the last maps
        // to the value of the same name.
        Assert.True(nome.TryParseCliente(out var cliente));
        Assert.Equal(esperado, cliente);
    }

    [Fact]
    public void TryParseCliente_RecusaClienteDesconhecido()
    {
        Assert.False("XPTO".TryParseCliente(out var cliente));
        // On failure the out value is null, and IsValidClient also rejects the name.
        Assert.Null(cliente);
        Assert.False("XPTO".IsValidClient());
    }
}
