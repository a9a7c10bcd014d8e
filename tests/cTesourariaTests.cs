/*
 * Checks that a receipt row (REC) and its payment rows (PAG) become one ERP treasury document,
 * either a settlement through pDocTesouraria or a transfer through pDocTesourariaTrans. Both
 * writers are expected to fill the same header and one line per payment. When the ERP refuses the
 * document, the transaction is undone.
 */
using System;
using System.Data;
using System.Linq;
using Interop.GcpBE900;
using MSSPrimavera9;
using Xunit;

public class cTesourariaTests : cTeste
{
    private readonly DataRow[] aPAG;

    public cTesourariaTests()
    {
        // The column defaults give every payment number R001, document type FA and series 2026, so
        // each row only adds its number and value.
        DataTable dtPAG = pTable("PAG", "NUM=R001 TDC=FA SER=2026 NDC VLR");
        aPAG = new[] { pRow(dtPAG, "NDC=101", "VLR=150.00"), pRow(dtPAG, "NDC=102", "VLR=75.25") };
    }

    private static DataRow pREC(string sTDC)
    {
        // The receipt shares NUM R001 with the payments. Only TDC varies between tests, as the
        // document type.
        return pRow("REC", "NUM=R001 TIP CLI=C001 TDC DTA=20261211", "TDC=" + sTDC);
    }

    private void pAssertDocumento(cDocumentoTesouraria objDoc)
    {
        Assert.Equal(new object[] { "000", "C", "C001", "CCC", new DateTime(2026, 12, 11), "EUR" }, new[] { "Filial", "TipoEntidade", "Entidade", "TipoConta", "DataDoc", "Moeda" }.Select(s => objDoc[s]));
        // One line per payment, in row order: type, document number and value parsed from NDC and
        // VLR.
        Assert.Equal(new object[] { "FA", 101, 150.0, "FA", 102, 75.25 }, objDoc.get_Linhas().SelectMany(l => new[] { l["TipoDoc"], l["NumDoc"], l["Valor"] }));
        // After a successful write the transaction must have been ended, not undone.
        Assert.Equal("Terminada", Erp.UltimaTransaccao);
    }

    [Fact]
    public void pDocTesouraria_WritesTheSettlementWithALinePerPayment()
    {
        Assert.True(cPrimavera.pDocTesouraria(new GcpBEDocumentoLiq(), pREC("RE"), aPAG, drSalesman, out sMsg), sMsg);
        pAssertDocumento(Erp.Comercial.Liquidacoes.Registos["RE/2026/1"]);
    }

    [Fact]
    public void pDocTesourariaTrans_WritesTheTransferWithALinePerPayment()
    {
        Assert.True(cPrimavera.pDocTesourariaTrans(new GcpBEDocumentoTransf(), pREC("TRF"), aPAG, drSalesman, out sMsg), sMsg);
        pAssertDocumento(Erp.Comercial.Transferencias.Registos["TRF/2026/1"]);
    }

    [Fact]
    public void pDocTesouraria_UndoesTheTransactionWhenTheERPRefusesTheDocument()
    {
        // An empty TDC leaves the settlement without Tipodoc. The ERP's refusal message is passed
        // through unchanged in sMsg.
        Assert.False(cPrimavera.pDocTesouraria(new GcpBEDocumentoLiq(), pREC(""), aPAG, drSalesman, out sMsg));
        Assert.Equal("Liquidacoes: o registo não tem Tipodoc.", sMsg);
        Assert.Equal("Desfeita", Erp.UltimaTransaccao);
        Assert.Empty(Erp.Comercial.Liquidacoes.Registos);
    }
}
