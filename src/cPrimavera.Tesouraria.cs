/*
 * Writes a salesman's receipt, with the documents it pays, into one of the ERP's treasury lists.
 * The two public entry points differ only in the document object and the list they pass,
 * settlements or transfers, to pDocTesourariaGrava. That method fills the header from the receipt
 * row, adds one line per payment row and saves the document inside a transaction. On any exception
 * it rolls back and returns false, with the exception text as the message.
 */
using System;
using System.Data;
using SQLiteUtils;
using MSSDUtils;

namespace MSSPrimavera9
{
    public partial class cPrimavera
    {
        public static bool pDocTesouraria(Interop.GcpBE900.GcpBEDocumentoLiq mDocLiq, DataRow dtCab, DataRow[] dtPag, DataRow drCurrentSalesman, out string sMsg, cSQLiteDatabase srv_database)
        {
            return pDocTesourariaGrava(mDocLiq, PrimaveraApp.Comercial.Liquidacoes, dtCab, dtPag, out sMsg);
        }

        public static bool pDocTesourariaTrans(Interop.GcpBE900.GcpBEDocumentoTransf mDocLiq, DataRow dtCab, DataRow[] dtPag, DataRow drCurrentSalesman, out string sMsg, cSQLiteDatabase srv_database)
        {
            return pDocTesourariaGrava(mDocLiq, PrimaveraApp.Comercial.Transferencias, dtCab, dtPag, out sMsg);
        }

        // A salesman's receipt (MSREC) with the pending documents it pays (MSPAG), written in one
        // transaction into the list given: the settlements or the transfers.
        private static bool pDocTesourariaGrava<T>(T mDocLiq, dynamic objLista, DataRow dtCab, DataRow[] dtPag, out string sMsg)
        {
            // The set_ calls bind at run time through dynamic, so one body serves both document
            // types.
            dynamic mDoc = mDocLiq;
            sMsg = "";
            try
            {
                // The transaction starts before the header is read, so a failure anywhere below,
                // including inside the list's Actualiza, reaches the catch, which rolls back.
                PrimaveraApp.IniciaTransaccao();
                string sFilial = PrimaveraApp.Comercial.Filiais.CodigoFilial;
                string sDocType = dtCab["RECTDC"].ToString();
                System.DateTime dDataDoc = cConversions.sysMSSDateToDateTime(dtCab["RECDTA"].ToString());
                string sSerie = PrimaveraApp.Comercial.Series.DaSerieDefeito("M", sDocType, dDataDoc);
                mDoc.set_Filial(ref sFilial);
                mDoc.set_Tipodoc(ref sDocType);
                mDoc.set_Serie(ref sSerie);
                mDoc.set_TipoEntidade("C");
                mDoc.set_Entidade(dtCab["RECCLI"].ToString());
                mDoc.set_TipoConta("CCC");
                mDoc.set_DataDoc(dDataDoc);
                mDoc.set_Moeda(PrimaveraApp.Contexto.MoedaBase);

                // Each payment row adds one line carrying its document type, series and number and
                // its paid value, each converted from text. An empty dtPag adds no lines.
                foreach (DataRow drPag in dtPag)
                    objLista.AdicionaLinha(ref mDocLiq, sFilial, "V", drPag["PAGTDC"].ToString(), drPag["PAGSER"].ToString(),
                                       cConversions.sysStringToInt(drPag["PAGNDC"].ToString()), 1, "PEN", 0, cConversions.sysStringToDouble(drPag["PAGVLR"].ToString()), 0, 0);
                objLista.Actualiza(mDocLiq, "", false, false, false);
                PrimaveraApp.TerminaTransaccao();
            }
            catch (Exception ex)
            {
                sMsg = ex.Message;
                PrimaveraApp.DesfazTransaccao();
            }

            return sMsg == "";
        }
    }
}
