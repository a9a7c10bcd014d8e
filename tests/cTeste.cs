// Shared set-up: the ERP stand-in registered, an MSS database with one salesman, and the company opened.
using System.Data;
using System.Linq;
using MSSDatabase;
using MSSPrimavera9;
using Interop.ErpBS900;
using SQLiteUtils;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base class for the tests. They share static state (cDatabase.dsDatabase,
/// cPrimavera.PrimaveraApp), so the assembly turns off parallel test runs.
/// </summary>
public abstract class cTeste
{
    /// <summary>
    /// Column specs for pTable. "NAME=value" sets a default, so an unset client row is TIP=C with
    /// PRC 1 and TDC 0.
    /// </summary>
    public const string sCLI = "TIP=C COD ACL DTC HRC CVD PAI NOM NM2 MOR LOC CPT TEL FAX TLM NCT PRC=1 TDC=0 ZON OBS REQ EML U01 U02";
    public const string sCNT = "CID CLI NOM TEL TLM FAX EML ANI CRG HOB OBS U01";
    /// <summary>
    /// The STP default carries a date and time that pAgenda turns into the activity's DataCriacao.
    /// </summary>
    public const string sAGD = "PRS ACL=1|A DSC STP=AGD-20261212090000-01 TIP CLI DTI HRI DTF HRF OBS STS";

    protected readonly DataRow drSalesman;
    protected readonly cSQLiteDatabase srv_database = new cSQLiteDatabase();
    protected string sMsg;

    /// <summary>
    /// The static constructor runs once, before the first test instance is built.
    /// </summary>
    static cTeste()
    {
        cInstalacao.pRegistaCLSIDs();
    }

    protected cTeste()
    {
        // Each test gets a new DataSet, so configuration and maps from earlier tests are dropped.
        cDatabase.dsDatabase = new DataSet();
        pCfg("CFGEmpresa", "DEMO");
        pCfg("CFGFieldCodDocPendente", "DSP");
        pCfg("CFGFieldCodDocLiquidacao", "LDP");
        // Becomes table MSUSR with columns USRCOD and USRUtilizador, the table that cDriver loads
        // as the salesmen.
        drSalesman = pRow("USR", "COD=V01 Utilizador=joao");
        cDatabase.dsDatabase.Tables.Add(drSalesman.Table);
        // Gives MSFM the columns FMTable, FMField and FMDefValue that cDriver filters on. pMap
        // fills them in that order.
        cDatabase.dsDatabase.Tables.Add(pTable("FM", "Table Field DefValue"));
        cDatabase.sUser = "V01";
        // pInitAPI runs only after MSCFG has its company name and document types.
        Xunit.Assert.True(cPrimavera.pInitAPI(out sMsg), sMsg);
    }

    protected static ErpBS Erp { get { return cPrimavera.PrimaveraApp; } }

    protected static void pCfg(string sName, string sValue)
    {
        // MSCFG keeps a single row with one column per setting, which is the row that
        // cDatabase.pGetParValue reads.
        if (!cDatabase.dsDatabase.Tables.Contains("MSCFG"))
            cDatabase.dsDatabase.Tables.Add("MSCFG").Rows.Add();
        DataTable dtCFG = cDatabase.dsDatabase.Tables["MSCFG"];
        if (!dtCFG.Columns.Contains(sName))
            dtCFG.Columns.Add(sName);
        dtCFG.Rows[0][sName] = sValue;
    }

    protected static void pMap(string sTable, string sField, string sDefValue)
    {
        // Needs the MSFM table that the constructor adds.
        cDatabase.dsDatabase.Tables["MSFM"].Rows.Add(sTable, sField, sDefValue);
    }

    // Table MS + sTable with the columns sTable + each name of sColumns ("NAME" or "NAME=default").
    protected static DataTable pTable(string sTable, string sColumns)
    {
        DataTable dt = new DataTable("MS" + sTable);
        foreach (string sColumn in sColumns.Split(' '))
            dt.Columns.Add(sTable + sColumn.Split('=')[0]).DefaultValue = sColumn.Contains("=") ? sColumn.Substring(sColumn.IndexOf('=') + 1) : "";
        return dt;
    }

    // A new row of dt, with the values "NAME=value" given.
    protected static DataRow pRow(DataTable dt, params string[] aValues)
    {
        DataRow dr = dt.Rows.Add();
        // Drops the "MS" prefix to get the column prefix back.
        string sTable = dt.TableName.Substring(2);
        foreach (string sValue in aValues)
            dr[sTable + sValue.Split('=')[0]] = sValue.Substring(sValue.IndexOf('=') + 1);
        return dr;
    }

    protected static DataRow pRow(string sTable, string sColumns, params string[] aValues)
    {
        return pRow(pTable(sTable, sColumns), aValues);
    }

    protected static object pCampo(Interop.StdBE900.cEntidade obj, string sNome)
    {
        // Single throws when the field is absent or appears twice.
        return ((Interop.StdBE900.StdBECampos)obj["CamposUtil"]).Single(c => c.Nome == sNome).Valor;
    }
}
