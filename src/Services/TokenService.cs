using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;

namespace IXTEREN.Lib.Gmud.Services;

/// <summary>
/// Serviço responsável por gerar e validar tokens JWT.
/// </summary>
public class TokenService
{
    private readonly byte[] _chave = Encoding.UTF8.GetBytes("SUBSTITUIR-PELA-CHAVE-DE-ASSINATURA-DA-LICENCA-COM-NO-MINIMO-64-BYTES");

    /// <summary>
    /// Valida uma licença JWT e retorna as informações do cliente.
    /// </summary>
    /// <param name="licenca">Licença JWT a ser validada.</param>
    /// <returns>Informações do cliente.</returns>
    /// <exception cref="SecurityTokenExpiredException">Se o token estiver expirado.</exception>
    public ClientInfo ValidateLicenca(string licenca)
    {
        JwtSecurityTokenHandler tokenHandler = new();
        TokenValidationParameters validationParameters = new()
        {
            ValidateIssuer = true,
            ValidateAudience = true,
            ValidateLifetime = true,
            ValidateIssuerSigningKey = true,
            ValidIssuer = "https://jwt.issuer.example",
            ValidAudience = "IXTEREN.Gmud",
            IssuerSigningKey = new SymmetricSecurityKey(_chave)
        };

        // Throws if the signature, issuer, audience or the token's own expiry check fails; no
        // result is returned in that case.
        tokenHandler.ValidateToken(licenca, validationParameters, out SecurityToken validatedToken);
        JwtSecurityToken jwtToken = (JwtSecurityToken)validatedToken;

        ClientInfo clientInfo = new()
        {
            Nome = jwtToken.Claims.First(x => x.Type == "Nome").Value,
            DataExpiracao = DateTime.Parse(jwtToken.Claims.First(x => x.Type == "DataExpiracao").Value)
        };

        // This is a second expiry check, based on the DataExpiracao claim, separate from the
        // token's own lifetime. Whichever of the two comes first ends the license.
        return clientInfo.DataExpiracao < DateTime.UtcNow ? throw new SecurityTokenExpiredException("Token expirado.") : clientInfo;
    }

    /// <summary>
    /// Gera uma nova licença JWT com base nas informações do cliente.
    /// </summary>
    /// <param name="clientInfo">Informações do cliente.</param>
    /// <returns>Licença JWT gerada.</returns>
    public string GenerateToken(ClientInfo clientInfo)
    {
        // HS512 needs a key of at least 64 bytes; a shorter key makes signing throw.
        SigningCredentials signingCredentials = new(new SymmetricSecurityKey(_chave), "HS512");
        Claim[] claims =
        [
            new Claim("Nome", clientInfo.Nome),
            new Claim("DataExpiracao", clientInfo.DataExpiracao.ToString("O"))
        ];

        JwtSecurityToken token = new(
            "https://jwt.issuer.example",
            "IXTEREN.Gmud",
            claims,
            null,
            DateTime.Now.AddYears(1),
            signingCredentials);

        JwtSecurityTokenHandler tokenHandler = new();
        return tokenHandler.WriteToken(token);
    }

    /// <summary>
    /// Classe que representa as informações do cliente.
    /// </summary>
    public class ClientInfo
    {
        /// <summary>
        /// Nome do cliente.
        /// </summary>
        public string Nome { get; set; }

        /// <summary>
        /// Data de expiração da licença.
        /// </summary>
        public DateTime DataExpiracao { get; set; }
    }
}
