// The sync program's part: loads a data file as the MSS database and integrates each of its rows.
using System;
using System.Data;
using System.Linq;
using MSSDatabase;
using MSSDriver;
using MSSPrimavera9;
using SQLiteUtils;

/// <summary>
/// Runs the sync for the data file named by the first argument and returns 0 when every table has
/// been walked, or 1 when the ERP cannot be started.
/// </summary>
class Program
{
    /// <summary>
    /// Every per-row integrator has this shape: it returns true on success, and otherwise false
    /// with the reason in sMsg, which pIntegra prints.
    /// </summary>
    delegate bool dIntegra(DataRow dr, out string sMsg);

    static int Main(string[] args)
    {
        // This runs before any ERP object is created, so that the entity classes can later be
        // created from their CLSIDs.
        Interop.ErpBS900.cInstalacao.pRegistaCLSIDs();
        // args[0] is the data file, and it is never checked, so a run with no argument throws here
        // before anything is integrated.
        cDatabase.dsDatabase.ReadXml(args[0]);
        // The user comes from the first MSUSR row, so an empty or absent MSUSR table throws here.
        cDatabase.sUser = cDatabase.dsDatabase.Tables["MSUSR"].Rows[0]["USRCOD"].ToString();
        string sMsg;
        // The load message is not checked, and the first salesman row is used for every
        // integration below, so an empty dtSalesman throws.
        cDriver.pLoadSalesmanSync(out sMsg);
        DataRow drSalesman = cDriver.dtSalesman.Rows[0];
        // When the ERP fails to start, the reason is printed and nothing is integrated.
        if (!cPrimavera.pInitAPI(out sMsg))
        {
            Console.WriteLine(sMsg);
            return 1;
        }

        cSQLiteDatabase srv_database = new cSQLiteDatabase();
        string sVersion = "9.0";
        // These tables are looked up once for all visit rows, and a table missing from the data
        // set gives null here rather than an exception.
        DataTable dtVIS = cDatabase.dsDatabase.Tables["MSVIS"], dtMVD = cDatabase.dsDatabase.Tables["MSMVD"], dtMTV = cDatabase.dsDatabase.Tables["MSMTV"];
        // A client row whose CLITIP is F is written as a supplier and any other as a client. The
        // tables run in this order: clients and suppliers, delivery places, contacts, visits,
        // agenda, expenses, then receipts.
        pIntegra("MSCLI", "CLICOD", (DataRow dr, out string s) => dr["CLITIP"].ToString() == "F"
            ? cPrimavera.pFornecedor(dr, drSalesman, srv_database, sVersion, out s)
            : cPrimavera.pCliente(dr, drSalesman, srv_database, sVersion, out s));
        pIntegra("MSLCE", "LCELCE", (DataRow dr, out string s) => cPrimavera.pLocaisEntrega(dr, drSalesman, srv_database, sVersion, out s));
        pIntegra("MSCNT", "CNTCID", (DataRow dr, out string s) => cPrimavera.pContactos(dr, drSalesman, srv_database, sVersion, out s));
        pIntegra("MSRTV", "RTVCOD", (DataRow dr, out string s) => cPrimavera.pVisitas(dr, dtVIS, drSalesman, dtMVD, dtMTV, 1, srv_database, sVersion, out s));
        pIntegra("MSAGD", "AGDSTP", (DataRow dr, out string s) => cPrimavera.pAgenda(dr, drSalesman, srv_database, sVersion, out s));
        pIntegra("MSDPS", "DPSNUM", (DataRow dr, out string s) => cPrimavera.pDocDespesa(dr, drSalesman, srv_database, sVersion, out s));
        // Each receipt takes the MSPAG rows whose PAGNUM equals its RECNUM, compared as text.
        // RECTIP T makes the receipt a transfer, and any other value makes it a settlement.
        pIntegra("MSREC", "RECNUM", (DataRow dr, out string s) =>
        {
            DataRow[] dtPag = cDatabase.dsDatabase.Tables["MSPAG"].Rows.Cast<DataRow>().Where(drPag => drPag["PAGNUM"].ToString() == dr["RECNUM"].ToString()).ToArray();
            return dr["RECTIP"].ToString() == "T"
                ? cPrimavera.pDocTesourariaTrans(new Interop.GcpBE900.GcpBEDocumentoTransf(), dr, dtPag, drSalesman, out s)
                : cPrimavera.pDocTesouraria(new Interop.GcpBE900.GcpBEDocumentoLiq(), dr, dtPag, drSalesman, out s);
        });

        cPrimavera.pDisposeAPI();
        return 0;
    }

    /// <summary>
    /// Tables absent from the data set are skipped without output. Each row prints one line, such
    /// as "MSCLI 123 OK", or the table, the code and the failure message.
    /// </summary>
    static void pIntegra(string sTable, string sCodeColumn, dIntegra fIntegra)
    {
        if (!cDatabase.dsDatabase.Tables.Contains(sTable))
            return;
        foreach (DataRow dr in cDatabase.dsDatabase.Tables[sTable].Rows)
        {
            string sMsg;
            Console.WriteLine(sTable + " " + dr[sCodeColumn] + " " + (fIntegra(dr, out sMsg) ? "OK" : sMsg));
        }
    }
}
