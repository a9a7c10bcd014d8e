/*
 * Checks that pInitAPI takes the user, password and ERP version from MSCFG and opens the company,
 * and that pDisposeAPI closes it. Version "1" selects the professional platform and "2" the
 * enterprise one, and both password forms must reach the ERP as the same plain value.
 */
using Interop.StdBE900;
using MSSPrimavera9;
using Xunit;

public class cInitAPITests : cTeste
{
    [Theory]
    [InlineData("ENCRYPTED:I7Ug1B6H4kYDd4exd182sg==", "1", EnumTipoPlataforma.tpProfissional)]
    [InlineData("Segredo#2026", "2", EnumTipoPlataforma.tpEmpresarial)]
    public void pInitAPI_OpensTheCompanyAndpDisposeAPIClosesIt(string sPassword, string sVersion, EnumTipoPlataforma tpPlataforma)
    {
        pCfg("CFGToPCUserName", "admin");
        pCfg("CFGToPCPassword", sPassword);
        pCfg("CFGERPVersion", sVersion);
        Assert.True(cPrimavera.pInitAPI(out sMsg), sMsg);
        Interop.ErpBS900.ErpBS objErp = Erp;
        Assert.Equal(new object[] { tpPlataforma, "DEMO", "admin", "Segredo#2026", "DEFAULT" }, new object[] { objErp.Plataforma, objErp.Empresa, objErp.Utilizador, objErp.Password, objErp.Instancia });

        // The second call checks that disposing twice does not throw. objErp was saved first
        // because PrimaveraApp must be null afterwards.
        cPrimavera.pDisposeAPI();
        cPrimavera.pDisposeAPI();
        Assert.False(objErp.EmpresaAberta);
        Assert.Null(cPrimavera.PrimaveraApp);
    }

    [Fact]
    public void pInitAPI_ReportsACompanyThatCannotBeOpened()
    {
        // The base constructor already opened DEMO, so an empty company name makes this second
        // initialisation fail.
        pCfg("CFGEmpresa", "");
        Assert.False(cPrimavera.pInitAPI(out sMsg));
        Assert.StartsWith("Abrir empresa : ", sMsg);
    }
}
