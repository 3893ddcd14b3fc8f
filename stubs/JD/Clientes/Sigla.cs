// Stand-in for the maker's JD library (not available here): the clients, the client chosen for
// this run and one small table of each client's products and integrations.
namespace JD.Clientes
{
    public static class Sigla
    {
        public enum Clientes
        {
            Lanlalor,
            J17DIFERENCIADO,
            J17FGTS_INSS,
            J17INSS
        }

        internal static readonly Dictionary<Clientes, (string NomeSistema, ProdutoIXTEREN[] Produtos, IntegracaoAPI[] Integracoes)> Tabela = new()
        {
            [Clientes.Lanlalor] = ("IXTEREN Lanlalor",
                [ProdutoIXTEREN.IXTEREN_Cartao, ProdutoIXTEREN.ConsignadoCartaoAcesso, ProdutoIXTEREN.FrontOfficeCartao,
                 ProdutoIXTEREN.Menu_FrontOffice, ProdutoIXTEREN.WebApiQITech, ProdutoIXTEREN.BPOServico],
                [IntegracaoAPI.QITech]),
            [Clientes.J17DIFERENCIADO] = ("IXTEREN Cartão",
                [ProdutoIXTEREN.IXTEREN_Cartao, ProdutoIXTEREN.IXTEREN_Cartao_Back, ProdutoIXTEREN.ConsignadoCartaoAcesso,
                 ProdutoIXTEREN.ConsignadoCartaoBack, ProdutoIXTEREN.FrontOfficeCartao, ProdutoIXTEREN.BackOfficeCartao,
                 ProdutoIXTEREN.Menu_FrontOffice, ProdutoIXTEREN.BPOServico],
                []),
            [Clientes.J17FGTS_INSS] = ("IXTEREN FGTS",
                [ProdutoIXTEREN.IXTEREN_FGTS, ProdutoIXTEREN.IXTEREN_FGTS_Back, ProdutoIXTEREN.IXTEREN_Consig,
                 ProdutoIXTEREN.IXTEREN_Consig_Back, ProdutoIXTEREN.ConsignadoFGTSAcesso, ProdutoIXTEREN.ConsignadoFGTSBack,
                 ProdutoIXTEREN.ConsignadoSaqueAcesso, ProdutoIXTEREN.ConsignadoSaqueBack, ProdutoIXTEREN.FrontOfficeFGTS,
                 ProdutoIXTEREN.BackOfficeFGTS, ProdutoIXTEREN.FrontOfficeConsignado, ProdutoIXTEREN.BackOfficeConsignado,
                 ProdutoIXTEREN.WebApiFGTS, ProdutoIXTEREN.WebApiConsignado, ProdutoIXTEREN.WebApiQITech, ProdutoIXTEREN.BPOServico],
                [IntegracaoAPI.QITech]),
            [Clientes.J17INSS] = ("IXTEREN Consignado",
                [ProdutoIXTEREN.IXTEREN_Consig, ProdutoIXTEREN.IXTEREN_Consig_Back, ProdutoIXTEREN.ConsignadoSaqueAcesso,
                 ProdutoIXTEREN.ConsignadoSaqueBack, ProdutoIXTEREN.FrontOfficeConsignado, ProdutoIXTEREN.BackOfficeConsignado,
                 ProdutoIXTEREN.WebApiConsignado, ProdutoIXTEREN.IXTEREN_WebApp_Comissoes, ProdutoIXTEREN.ComissoesBackOffice,
                 ProdutoIXTEREN.IXTEREN_WebApp_Contabil, ProdutoIXTEREN.ContabilBackOffice, ProdutoIXTEREN.IXTEREN_WebApional,
                 ProdutoIXTEREN.WebApi_BackOffice, ProdutoIXTEREN.WebApiJwt, ProdutoIXTEREN.BPOServico],
                []),
        };

        /// <summary>
        /// The client of this run, set by DefineCliente.
        /// </summary>
        public static Clientes Cliente { get; private set; }

        public static void DefineCliente(Clientes cliente)
        {
            Cliente = cliente;
        }

        public static bool HasProduct(ProdutoIXTEREN produto)
        {
            return Cliente.PossuiProduto(produto);
        }
    }

    public static class SiglaExtensions
    {
        public static bool PossuiProduto(this Sigla.Clientes cliente, ProdutoIXTEREN produto)
        {
            return Sigla.Tabela[cliente].Produtos.Contains(produto);
        }

        public static bool PossuiIntegracao(this Sigla.Clientes cliente, IntegracaoAPI integracao)
        {
            return Sigla.Tabela[cliente].Integracoes.Contains(integracao);
        }

        public static string GetNomeSistema(this Sigla.Clientes cliente)
        {
            return Sigla.Tabela[cliente].NomeSistema;
        }
    }
}
