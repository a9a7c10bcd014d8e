// Small working replacements of the framework libraries MSSDatabase (the MSS database: a DataSet that
// the host loads), MSSDriver (the salesmen and user-field maps read from it) and SQLiteUtils (the
// server database, which the adapter only hands on).
using System.Data;
using System.Linq;

namespace MSSDatabase
{
    public static class cDatabase
    {
        public enum ERPs { PRI900 }

        public const string sEncryptionPassword = "MSS-Stand-In-2026";

        public static DataSet dsDatabase = new DataSet();

        public static string sUser = "";

        // The column sName of the first MSCFG row; "" when the table, row or column is missing.
        public static string pGetParValue(string sName)
        {
            DataTable dtCFG = dsDatabase.Tables["MSCFG"];
            if (dtCFG == null || dtCFG.Rows.Count == 0 || !dtCFG.Columns.Contains(sName))
                return "";
            return dtCFG.Rows[0][sName].ToString();
        }
    }
}

namespace SQLiteUtils
{
    public class cSQLiteDatabase { }
}

namespace MSSDriver
{
    using MSSDatabase;

    public static class cDriver
    {
        public static DataTable dtSalesman;
        public static DataTable dtFieldMaps;

        private static DataTable pLoadTable(string sTable, out string sMsg)
        {
            DataTable dt = cDatabase.dsDatabase.Tables[sTable];
            sMsg = dt == null ? "A tabela " + sTable + " não existe na base de dados MSS." : "";
            return dt;
        }

        public static bool pLoadSalesmanSync(out string sMsg)
        {
            dtSalesman = pLoadTable("MSUSR", out sMsg);
            return sMsg == "";
        }

        public static void pLoadFieldMaps(string sMSSProductVersion, cDatabase.ERPs erp, bool bReload)
        {
            string sMsg;
            if (bReload || dtFieldMaps == null)
                dtFieldMaps = pLoadTable("MSFM", out sMsg);
        }

        // The loaded maps of sTable; none: an empty array.
        public static DataRow[] pGetCamposUtilizadorTable(string sTable, out string sMsg)
        {
            sMsg = dtFieldMaps == null ? "A tabela MSFM não foi carregada." : "";
            if (dtFieldMaps == null)
                return new DataRow[0];
            return dtFieldMaps.Rows.Cast<DataRow>().Where(r => r["FMTable"].ToString() == sTable).ToArray();
        }

        // The column of the data row that holds the mapped value: table + FMField.
        public static string pGetMSSField(DataRow drMap, string sTable)
        {
            return sTable + drMap["FMField"].ToString();
        }
    }
}
