// Stand-in for the maker's JD library (not available here): the product enum, with only the
// members that src/ names. DefaultValue is the solution, DLL and product name of a package.
using System.ComponentModel;

namespace JD
{
    public enum ProdutoIXTEREN
    {
        [DefaultValue("IXTEREN.Cartao"), Description("IXTEREN Cartão")]
        IXTEREN_Cartao,
        [DefaultValue("IXTEREN.Cartao.Back"), Description("IXTEREN Cartão - BackOffice")]
        IXTEREN_Cartao_Back,
        [DefaultValue("IXTEREN.Consig"), Description("IXTEREN Consignado")]
        IXTEREN_Consig,
        [DefaultValue("IXTEREN.Consig.Back"), Description("IXTEREN Consignado - BackOffice")]
        IXTEREN_Consig_Back,
        [DefaultValue("IXTEREN.FGTS"), Description("IXTEREN FGTS")]
        IXTEREN_FGTS,
        [DefaultValue("IXTEREN.FGTS.Back"), Description("IXTEREN FGTS - BackOffice")]
        IXTEREN_FGTS_Back,
        [DefaultValue("IXTEREN.WebApp.Comissoes"), Description("IXTEREN WebApp Comissões")]
        IXTEREN_WebApp_Comissoes,
        [DefaultValue("IXTEREN.WebApp.Contabil"), Description("IXTEREN WebApp Contábil")]
        IXTEREN_WebApp_Contabil,
        [DefaultValue("IXTEREN.WebApional"), Description("IXTEREN WebApi Relacional")]
        IXTEREN_WebApional,

        [DefaultValue("Consignado.Cartao.Acesso"), Description("Cartão consignado - Acesso")]
        ConsignadoCartaoAcesso,
        [DefaultValue("Consignado.Cartao.Back"), Description("Cartão consignado - BackOffice")]
        ConsignadoCartaoBack,
        [DefaultValue("Consignado.Saque.Acesso"), Description("Empréstimo consignado - Acesso")]
        ConsignadoSaqueAcesso,
        [DefaultValue("Consignado.Saque.Back"), Description("Empréstimo consignado - BackOffice")]
        ConsignadoSaqueBack,
        [DefaultValue("Consignado.FGTS.Acesso"), Description("FGTS - Acesso")]
        ConsignadoFGTSAcesso,
        [DefaultValue("Consignado.FGTS.Back"), Description("FGTS - BackOffice")]
        ConsignadoFGTSBack,

        [DefaultValue("WebAppFrontCartao"), Description("FrontOffice Cartão")]
        FrontOfficeCartao,
        [DefaultValue("WebAppFrontConsig"), Description("FrontOffice Consignado")]
        FrontOfficeConsignado,
        [DefaultValue("WebAppFrontFGTS"), Description("FrontOffice FGTS")]
        FrontOfficeFGTS,
        // The three back offices are one solution; the client's products tell them apart.
        [DefaultValue("WebAppBackOffice"), Description("BackOffice Cartão")]
        BackOfficeCartao,
        [DefaultValue("WebAppBackOffice"), Description("BackOffice Consignado")]
        BackOfficeConsignado,
        [DefaultValue("WebAppBackOffice"), Description("BackOffice FGTS")]
        BackOfficeFGTS,
        [DefaultValue("WebAppComissoes"), Description("BackOffice Comissões")]
        ComissoesBackOffice,
        [DefaultValue("WebAppContabil"), Description("BackOffice Contábil")]
        ContabilBackOffice,
        [DefaultValue("WebAppMenu"), Description("FrontOffice Menu")]
        Menu_FrontOffice,
        [DefaultValue("WebApiQITech"), Description("WebApi QITech")]
        WebApiQITech,
        [DefaultValue("WebApiJwt"), Description("WebApi JWT")]
        WebApiJwt,
        [DefaultValue("WebApiFGTS"), Description("WebApi FGTS")]
        WebApiFGTS,
        [DefaultValue("WebApiConsig"), Description("WebApi Consignado")]
        WebApiConsignado,
        [DefaultValue("WebApiRela"), Description("WebApi BackOffice")]
        WebApi_BackOffice,
        [DefaultValue("BPO.Servicos"), Description("BPO Serviços")]
        BPOServico,
        [DefaultValue("WorkerService"), Description("Worker Service")]
        WorkerService
    }

    public enum IntegracaoAPI
    {
        QITech
    }
}
