using System;
using System.Data;
using System.Linq;
using Interop.CrmBE900;
using Interop.GcpBE900;
using Interop.StdBE900;
using MSSPrimavera9;
using Xunit;

public class cPrimaveraTests : cTeste
{
    [Fact]
    public void pCliente_CreatesThenEditsTheClient()
    {
        // In ACL=||||||||A|V01 the 10th pipe-separated piece, V01, is the salesman expected in
        // Vendedor. DTC and HRC join into DataCriacao.
        Assert.True(cPrimavera.pCliente(pRow("CLI", sCLI, "COD=C001", "NOM=Silva Lda", "ACL=||||||||A|V01", "DTC=20261201", "HRC=093000", "PRC=1"), drSalesman, srv_database, "9", out sMsg), sMsg);
        Assert.Equal("0", Erp.Comercial.Clientes.Registos["C001"]["LinhaPrecos"]);
        // A second call for C001 without ACL, DTC or HRC is an edit. Single() below proves no
        // second client was added, and Vendedor and DataCriacao keep the values from the first
        // call. NM2 becomes Nome while NOM becomes NomeFiscal, REQ=S sets SujeitoRecargo and Moeda
        // defaults to EUR.
        Assert.True(cPrimavera.pCliente(pRow("CLI", sCLI, "COD=C001", "NOM=Silva Lda", "NM2=Silva Braga", "PRC=0", "REQ=S"), drSalesman, srv_database, "9", out sMsg), sMsg);

        GcpBECliente objCli = Erp.Comercial.Clientes.Registos.Values.Single();
        Assert.Equal(new object[] { "V01", new DateTime(2026, 12, 1, 9, 30, 0), "Silva Braga", "Silva Lda", "0", true, "EUR" },
            new[] { "Vendedor", "DataCriacao", "Nome", "NomeFiscal", "LinhaPrecos", "SujeitoRecargo", "Moeda" }.Select(s => objCli[s]));
        // The edit is expected to stamp DataUltimaActualizacao.
        Assert.NotNull(objCli["DataUltimaActualizacao"]);
    }

    [Theory]
    [InlineData("ES", "1")]
    [InlineData("PT", "0")]
    public void pCliente_WritesAProspectWithoutItsPrefix(string sPais, string sTipoMercado)
    {
        // A prospect (TIP=P) goes to the CRM external entities under its code without the "P."
        // prefix, so P.PR01 is stored as PR01. The country decides TipoMercado: ES gives "1" and
        // PT gives "0".
        Assert.True(cPrimavera.pCliente(pRow("CLI", sCLI, "TIP=P", "COD=P.PR01", "NOM=Garcia", "PAI=" + sPais), drSalesman, srv_database, "9", out sMsg), sMsg);
        Assert.Equal(sTipoMercado, Erp.CRM.EntidadesExternas.Registos["PR01"]["TipoMercado"]);
    }

    [Fact]
    public void pCliente_SkipsProspectsWhenTheyAreNotIntegrated()
    {
        pCfg("CFGNaoIntegraProspects", "1");
        // Skipping a prospect still counts as success, which is why the call is asserted true
        // while nothing is written.
        Assert.True(cPrimavera.pCliente(pRow("CLI", sCLI, "TIP=P", "COD=P.PR01"), drSalesman, srv_database, "9", out sMsg));
        Assert.Empty(Erp.CRM.EntidadesExternas.Registos);
    }

    [Fact]
    public void pFornecedor_WritesTheSupplierWithoutItsPrefix()
    {
        // "F.FO01" is stored as FO01. The TDC text "2.5" must arrive in Desconto as a float, not a
        // double.
        Assert.True(cPrimavera.pFornecedor(pRow("CLI", sCLI, "TIP=F", "COD=F.FO01", "NOM=Costa", "TDC=2.5"), drSalesman, srv_database, "9", out sMsg), sMsg);
        Assert.Equal(new object[] { "Costa", 2.5f }, new[] { "Nome", "Desconto" }.Select(s => Erp.Comercial.Fornecedores.Registos["FO01"][s]));
    }

    [Fact]
    public void pLocaisEntrega_CutsTheCodeToFiveCharacters()
    {
        // The LCE code ARMAZEM1 keeps only its first five characters, so the alternative address
        // is keyed C/C001/ARMAZ.
        Assert.True(cPrimavera.pLocaisEntrega(pRow("LCE", "COD LCE MOR LOC CPT TEL PAI", "COD=C001", "LCE=ARMAZEM1", "MOR=Rua 3"), drSalesman, srv_database, "9", out sMsg), sMsg);
        Assert.Equal("Rua 3", Erp.Comercial.MoradasAlternativas.Registos["C/C001/ARMAZ"]["Morada"]);
    }

    [Fact]
    public void pContactos_RebuildsTheIDAndWritesCodeNotesBirthdayAndUserFields()
    {
        pMap("CNT", "U01", "Contactos.CDU_DataAbertura");
        // U01 is mapped to Contactos.CDU_DataAbertura, so its yyyyMMdd text must come back as a
        // DateTime.
        Assert.True(cPrimavera.pContactos(pRow("CNT", sCNT, "CID=A1B2C3D4E5F6G7H8I9J0K1", "CLI=CLI001", "NOM=Ana Carolina", "ANI=0315", "OBS=De manha", "U01=20261130"), drSalesman, srv_database, "9", out sMsg), sMsg);

        // The 22-character CID is expected to be rebuilt into 36 characters: "0000", the first 9
        // characters, "-", the next 4, "-", 4 more, "-", the last 5, then "0000000".
        CrmBEContacto objCnt = Erp.CRM.Contactos.Registos["0000A1B2C3D4E-5F6G-7H8I-9J0K10000000"];
        // The contact code is the client code plus the name, cut to 15 characters: "CLI001" plus
        // the first 9 characters of NOM.
        Assert.Equal("CLI001Ana Carol", objCnt["Contacto"]);
        // ANI holds month and day (0315), and the birthday is placed in the current year.
        Assert.Equal(new DateTime(DateTime.Now.Year, 3, 15), objCnt["DataNascimento"]);
        Assert.Equal(new object[] { "OBSERVACOES", "De manha" }, new[] { "Resumo", "Descricao" }.Select(s => objCnt.get_LinhasNota().Single()[s]));
        Assert.Equal("CLI001", objCnt.get_LinhasEntidade().Single()["Entidade"]);
        // The call is expected to create the MSS contact type when it is missing.
        Assert.True(Erp.CRM.TiposContacto.Existe("MSS"));
        Assert.Equal(new DateTime(2026, 11, 30), pCampo(objCnt, "CDU_DataAbertura"));
    }

    [Fact]
    public void pContactos_KeepsTheHobbyNoteOfAContactWithoutObservations()
    {
        // With no OBS, the HOB value becomes the contact's only note, under the summary HOBBY.
        Assert.True(cPrimavera.pContactos(pRow("CNT", sCNT, "CID=6F9619FF-8B86-D011-B42D-00C04FC964FF", "CLI=C001", "NOM=Rui", "HOB=Pesca"), drSalesman, srv_database, "9", out sMsg), sMsg);
        Assert.Equal(new object[] { "HOBBY", "Pesca" }, new[] { "Resumo", "Descricao" }.Select(s => Erp.CRM.Contactos.Registos.Values.Single().get_LinhasNota().Single()[s]));
    }

    [Fact]
    public void pVisitas_CreatesTheActivityTypeAndDescribesTheAnswers()
    {
        // The MTV row supplies the activity type's code and description. The MVD rows hold the
        // questions of that type by line number, and the RTV columns V01..V50 hold the answers by
        // the same numbers.
        DataTable dtMTV = pTable("MTV", "COD TER DSC ORD TIP");
        pRow(dtMTV, "COD=VIS", "TER=0", "DSC=Visita comercial", "TIP=P");
        DataTable dtMVD = pTable("MVD", "COD LIN LBP");
        pRow(dtMVD, "COD=VIS", "LIN=1", "LBP=Tem stock?");
        pRow(dtMVD, "COD=VIS", "LIN=3", "LBP=Encomenda");
        DataTable dtVIS = pTable("VIS", "DTI HRI DTF HRF CLI");
        // The start of the activity comes from this VIS row (DTI+HRI, 10:00), not from the RTV
        // visit date DTV.
        pRow(dtVIS, "DTI=20261210", "HRI=100000", "DTF=20261210", "HRF=110000", "CLI=C001");
        string sRTV = "TPV CLI ACL DTV HRV DSC GP1 GP2 " + string.Join(" ", Enumerable.Range(1, 50).Select(i => "V" + i.ToString("00")));
        DataRow drRTV = pRow("RTV", sRTV, "TPV=VIS", "CLI=C001", "DTV=20261209", "DSC=Mensal", "V01=Sim", "V03=Janeiro");

        Assert.True(cPrimavera.pVisitas(drRTV, dtVIS, drSalesman, dtMVD, dtMTV, 1, srv_database, "9", out sMsg), sMsg);

        CrmBETipoActividade objTipo = Erp.CRM.TiposActividade.Registos["VIS"];
        CrmBEActividade objActv = Erp.CRM.Actividades.Registos.Values.Single();
        string n = Environment.NewLine;
        Assert.Equal("Visita comercial", objTipo["Descricao"]);
        // The description is DSC, a blank line, then for each answered question its text, a
        // newline and the answer, followed by a blank line. Utilizador comes from the salesman
        // row.
        Assert.Equal(new object[] { objTipo.get_ID(), "joao", "C001", new DateTime(2026, 12, 10, 10, 0, 0), "Mensal" + n + n + "Tem stock?" + n + "Sim" + n + n + "Encomenda" + n + "Janeiro" + n + n },
            new[] { "IDTipoActividade", "Utilizador", "EntidadePrincipal", "DataInicio", "Descricao" }.Select(s => objActv[s]));
    }

    [Fact]
    public void pAgenda_CreatesAnEntryThenEditsTheActivityThatTheERPHolds()
    {
        // The activity type must exist before pAgenda, which only looks it up by code.
        CrmBETipoActividade objTipo = new CrmBETipoActividade();
        objTipo.set_TipoActividade("VIS");
        Erp.CRM.TiposActividade.Actualiza(objTipo);
        // With HRI 10:00 and no DTF or HRF, DataFim is expected at 10:30. DataCriacao comes from
        // the date and time inside the sAGD default of STP. The prospect code "P.PR01" gives
        // entity type "X" and code PR01.
        Assert.True(cPrimavera.pAgenda(pRow("AGD", sAGD, "TIP=VIS", "DSC=Visitar", "CLI=P.PR01", "ACL=1|A|0|0|P", "DTI=20261215", "HRI=100000"), drSalesman, srv_database, "9", out sMsg), sMsg);

        CrmBEActividade objActv = Erp.CRM.Actividades.Registos.Values.Single();
        Assert.Equal(new object[] { objTipo.get_ID(), new DateTime(2026, 12, 12, 9, 0, 0), "X", "PR01", new DateTime(2026, 12, 15, 10, 30, 0), "Visitar", "0" },
            new[] { "IDTipoActividade", "DataCriacao", "TipoEntidadePrincipal", "EntidadePrincipal", "DataFim", "Descricao", "Estado" }.Select(s => objActv[s]));

        // ACL "1|E" marks an edit, and STP carries the ERP activity ID so the same record is found
        // and changed. OBS replaces Descricao and STS=S sets Estado to "1".
        Assert.True(cPrimavera.pAgenda(pRow("AGD", sAGD, "TIP=VIS", "DSC=Visitar", "ACL=1|E", "STP=" + objActv["ID"], "OBS=Feito", "STS=S"), drSalesman, srv_database, "9", out sMsg), sMsg);
        Assert.Equal(new object[] { "Feito", "1" }, new[] { "Descricao", "Estado" }.Select(s => Erp.CRM.Actividades.Registos.Values.Single()[s]));
    }

    [Theory]
    [InlineData("1", true)]
    [InlineData("0", false)]
    public void pAgenda_IntegratesAutomaticEntriesOnlyWhenTheOptionIsOn(string sIntegraAuto, bool bEscrita)
    {
        // PRS=A marks an automatic entry, which is written with the CFGAGDAutoERPCode type only
        // when CFGIntegraAGDAuto is "1". The call succeeds in both cases.
        pCfg("CFGIntegraAGDAuto", sIntegraAuto);
        pCfg("CFGAGDAutoERPCode", "AUTO");
        CrmBETipoActividade objTipo = new CrmBETipoActividade();
        objTipo.set_TipoActividade("AUTO");
        Erp.CRM.TiposActividade.Actualiza(objTipo);
        Assert.True(cPrimavera.pAgenda(pRow("AGD", sAGD, "PRS=A", "TIP=VIS", "DSC=Seguimento", "DTI=20261220"), drSalesman, srv_database, "9", out sMsg), sMsg);
        Assert.Equal(bEscrita ? new object[] { objTipo.get_ID() } : new object[0], Erp.CRM.Actividades.Registos.Values.Select(a => a["IDTipoActividade"]));
    }

    [Fact]
    public void pDocDespesa_WritesAPendingDocumentOrASettlementOfIt()
    {
        string sDPS = "rcv ACL SER NUM VLT DTA TDP DSC";
        // rcv=N writes a pending document keyed by the CFGFieldCodDocPendente type (DSP), SER and
        // NUM. The entity is the second ACL piece and VLT "42.50" becomes 42.5.
        Assert.True(cPrimavera.pDocDespesa(pRow("DPS", sDPS, "rcv=N", "ACL=1|V01", "SER=2026", "NUM=15", "VLT=42.50", "DTA=20261209", "TDP=LDP"), drSalesman, srv_database, "9", out sMsg), sMsg);
        // rcv=S writes a settlement of the CFGFieldCodDocLiquidacao type (LDP), with one line
        // pointing back at DSP number 15.
        Assert.True(cPrimavera.pDocDespesa(pRow("DPS", sDPS, "rcv=S", "ACL=1|V01", "SER=2026", "NUM=15", "VLT=42.50"), drSalesman, srv_database, "9", out sMsg), sMsg);

        Assert.Equal(new object[] { "V01", 42.5, "LDP" }, new[] { "Entidade", "ValorTotal", "TipoDocLiq" }.Select(s => Erp.Comercial.Pendentes.Registos["DSP/2026/15"][s]));
        GcpBEDocumentoLiq objLiq = Erp.Comercial.Liquidacoes.Registos.Values.Single();
        Assert.Equal(new object[] { "LDP", "V01", "DSP", 15, 42.5 }, new[] { objLiq["Tipodoc"], objLiq["Entidade"], objLiq.get_Linhas().Single()["TipoDoc"], objLiq.get_Linhas().Single()["NumDoc"], objLiq.get_Linhas().Single()["Valor"] });
    }

    [Fact]
    public void CamposUtilDocDesbloqueados_SetsTheBlockFieldOnlyWhenItIsConfigured()
    {
        GcpBEDocumentoVenda objDoc = new GcpBEDocumentoVenda();
        // While CFGPriIntDocCliBlockUserField is unset, CamposUtil stays null.
        cPrimavera.CamposUtilDocDesbloqueados(objDoc, out sMsg);
        Assert.Null(objDoc["CamposUtil"]);

        pCfg("CFGPriIntDocCliBlockUserField", "CDU_Desbloqueado");
        cPrimavera.CamposUtilDocDesbloqueados(objDoc, out sMsg);
        // Single() also shows that the set-up adds exactly one bit field with value 1.
        StdBECampo objCampo = ((StdBECampos)objDoc["CamposUtil"]).Single();
        Assert.Equal(new object[] { "CDU_Desbloqueado", EnumTipoCampo.tcBit, 1 }, new[] { objCampo.Nome, objCampo.Tipo, objCampo.Valor });
    }

    [Fact]
    public void PreencheCamposUtilizador_ConvertsDatesAndSplitsSeveralFields()
    {
        pMap("CLI", "U01", "Clientes.CDU_DataAbertura");
        // A map may name several fields separated by "|". The value is split the same way, so x
        // goes to CDU_A and y to CDU_B.
        pMap("CLI", "U02", "Clientes.CDU_A|Clientes.CDU_B|");
        Assert.True(cPrimavera.pCliente(pRow("CLI", sCLI, "COD=C001", "U01=20261201", "U02=x|y|"), drSalesman, srv_database, "9", out sMsg), sMsg);

        GcpBECliente objCli = Erp.Comercial.Clientes.Registos["C001"];
        Assert.Equal(new object[] { new DateTime(2026, 12, 1), "x", "y" }, new[] { "CDU_DataAbertura", "CDU_A", "CDU_B" }.Select(s => pCampo(objCli, s)));
    }

    [Fact]
    public void PreencheCamposUtilizador_KeepsOnlySalesDocumentFieldsForModuleV()
    {
        pMap("CLI", "U01", "CabecDoc.CDU_Doc");
        pMap("CLI", "U02", "Clientes.CDU_A");
        StdBECampos objCampos = new StdBECampos();
        // For module "V" only the CabecDoc map is kept, and its field is written under the bare
        // name CDU_Doc.
        Assert.True(cPrimavera.PreencheCamposUtilizador(pRow("CLI", sCLI, "U01=d", "U02=a"), ref objCampos, new StdBECampos(), "CLI", srv_database, "9", "V", out sMsg));
        Assert.Equal("CDU_Doc", objCampos.Single().Nome);
    }

    [Fact]
    public void PreencheCamposUtilizador_FailureRollsTheIntegrationBack()
    {
        // U09 is not a column of the sCLI row, so reading the user fields fails.
        pMap("CLI", "U09", "Clientes.CDU_X");
        Assert.False(cPrimavera.pCliente(pRow("CLI", sCLI, "COD=C001"), drSalesman, srv_database, "9", out sMsg));
        Assert.StartsWith("Ocorreu um erro ao integrar os campos de utilizador na tabela (MSCLI): ", sMsg);
        // That failure must undo the whole ERP transaction and leave no client behind.
        Assert.Equal("Desfeita", Erp.UltimaTransaccao);
        Assert.Empty(Erp.Comercial.Clientes.Registos);
    }
}
