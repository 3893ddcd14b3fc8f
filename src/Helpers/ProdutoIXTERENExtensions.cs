/*
 * Resolves a product name to JD.ProdutoIXTEREN by trying two lookups, each accepted only when the
 * found value's ToDefaultValue equals the input exactly; IsValidProduct reports only the out flag.
 */
using JD.Util.Tipos;

namespace IXTEREN.Lib.Gmud.Helpers
{
    internal class ProdutoIXTERENExtensions
    {
        public static bool IsValidProduct(string nomeProdutoIXTEREN)
        {
            TryParseProduto(nomeProdutoIXTEREN, out bool parseOk);
            return parseOk;
        }
        public static JD.ProdutoIXTEREN? TryParseProduto(string nomeProdutoIXTEREN, out bool parsed)
        {
            parsed = false;
            try
            {
                // Tenta parsear pelo nome default do PRODUTOBKS.
                var produto = nomeProdutoIXTEREN.Parse<JD.ProdutoIXTEREN>();
                // A name that parses but whose default value differs falls through to the second
                // lookup instead of being returned.
                if (nomeProdutoIXTEREN == produto.ToDefaultValue())
                {
                    parsed = true;
                    return produto;
                }
            }
            catch (Exception)
            {
                // Se não encontrar pelo nome default, tenta pelo Value do outro metodo
            }
            // Exceptions from this second lookup are not caught and reach the caller.
            var produtoValueDefault = nomeProdutoIXTEREN.GetEnumValueFromDefaultValue<JD.ProdutoIXTEREN>();
            if (nomeProdutoIXTEREN == produtoValueDefault.ToDefaultValue())
            {
                parsed = true;
                return produtoValueDefault;
            }               
            return null;
        }
    }
}
