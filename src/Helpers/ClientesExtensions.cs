/*
 * Maps client-name strings and licences to Clientes values. TryParseCliente rewrites three alias
 * names to enum member names, then parses, turning any parse exception into false; IsValidClient
 * only reports that result. DefineSiglaCliente validates a licence through TokenService, parses
 * the name it carries with TryParseCliente, passes the value to DefineCliente and returns Cliente,
 * both reached through the static Sigla import.
 */
using IXTEREN.Lib.Gmud.Services;
using JD.Util.Tipos;
using Microsoft.IdentityModel.Tokens;
using static JD.Clientes.Sigla;

namespace IXTEREN.Lib.Gmud.Helpers
{
    public static class ClientesExtensions
    {
        public static bool IsValidClient(this string clientName)
        {
            return TryParseCliente(clientName, out var _);
        }

        public static bool TryParseCliente(this string clientName, out Clientes? cliente)
        {

            // Busca os nomes corretos das siglas de clientes.
            if (clientName == "J17CARTAO")
            {
                // Example: "J17CARTAO" becomes the text of Clientes.J17DIFERENCIADO, which then
                // parses; the comparisons are exact and case-sensitive, so "j17cartao" is not
                // rewritten.
                clientName = Clientes.J17DIFERENCIADO.ToString();
            }
            else if (clientName == "J17FGTS")
            {
                clientName = Clientes.J17FGTS_INSS.ToString();
            }
            else if (clientName == "J17CONSIG")
            {
                clientName = Clientes.J17INSS.ToString();
            }
            try
            {
                // Any exception from Parse, not only an unknown name, yields false with cliente
                // set to null.
                cliente = clientName.Parse<Clientes>();
                return true;
            }
            catch (Exception)
            {
                cliente = null;
                return false;
            }

        }

        /// <summary>
        /// Define e retorna a sigla do cliente com base na licença informada.
        /// </summary>
        /// <param name="licenca"></param>
        /// <returns></returns>
        public static Clientes DefineSiglaCliente(this string licenca)
        {
            TokenService.ClientInfo? clientInfo;

            try
            {
                clientInfo = new TokenService().ValidateLicenca(licenca);
            }
            catch (SecurityTokenExpiredException ex)
            {
                throw new SecurityTokenExpiredException("Licença expirada.", ex);
            }
            Clientes? cliente = null;
            // A null ClientInfo and an unparsable name both end in KeyNotFoundException; only an
            // expired token gets its own message.
            if (clientInfo == null || !TryParseCliente(clientInfo.Nome, out cliente))
            {
                throw new KeyNotFoundException("Impossível de encontrar cliente valido com a licença informada.");
            }

            DefineCliente(cliente.Value);
            return Cliente;
        }
    }
}
