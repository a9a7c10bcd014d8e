/*
 * Pushes rows from local data tables into an ERP company through the COM API object held in the
 * static PrimaveraApp. The rows cover customers and type-P entities, delivery addresses, contacts,
 * suppliers, visits, agenda entries and expenses. pInitAPI must succeed first, because it creates
 * that object and opens the company; pDisposeAPI closes it again. The record-writing methods share
 * one pattern: open an ERP transaction, load an existing record with Edita or create a new COM
 * object by CLSID, copy the row's columns onto it, add mapped user fields through
 * PreencheCamposUtilizador, save with Actualiza and commit. Any exception rolls the transaction
 * back and comes out as the sMsg text, so each method returns true only when sMsg ends empty.
 */
using System;
using System.Data;
using SQLiteUtils;
using MSSDatabase;
using MSSDUtils;
using System.Linq;
using MSSDriver;

namespace MSSPrimavera9
{
    public partial class cPrimavera
    {
        /// <summary>
        /// The single ERP session shared by every static method here. It is null until pInitAPI
        /// creates it, and null again after pDisposeAPI. The record-writing methods use it without
        /// a null check, so they depend on a successful pInitAPI.
        /// </summary>
        public static Interop.ErpBS900.ErpBS PrimaveraApp = null;

        public static System.Data.DataTable dtPerguntasVisitas = new System.Data.DataTable();

        /// <summary>
        /// Runs in two stages, creating the COM object and then opening the company. The message
        /// prefix in sMsg tells which stage failed. If opening the company fails, PrimaveraApp
        /// stays assigned to the created object even though no company is open, and the method
        /// returns false.
        /// </summary>
        public static bool pInitAPI(out string sMsg)
        {
            sMsg = "";

            try
            {
                // The ERP business-services object is created by CLSID through Activator.
                // CreateInstance throws when that COM class cannot be instantiated on this
                // machine, which lands in the first catch.
                PrimaveraApp = (Interop.ErpBS900.ErpBS)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("B72BDFE5-26F5-4952-BE6A-556F6BBFCA7D")));
            }
            catch (Exception ex)
            {
                sMsg = "Create Object App : " + ex.Message;
                // Returns before the second try, so no company parameters are read when the COM
                // object could not be created.
                return false;
            }

            try
            {
                // Company, user, password and instance are read from configuration parameters on
                // every call, so changed parameters take effect at the next pInitAPI.
                string sEmpresa = cDatabase.pGetParValue("CFGEmpresa");
                string sUser = cDatabase.pGetParValue("CFGToPCUserName");
                string sPassword = "";
                string sPass = cDatabase.pGetParValue("CFGToPCPassword");
                // A stored password that starts with "ENCRYPTED:" is decrypted from the text after
                // that prefix, using cDatabase.sEncryptionPassword and the fixed key argument. Any
                // other stored value is used as the plain password.
                if (cStrings.sysLeft(sPass, "ENCRYPTED:".Length) == "ENCRYPTED:")
                    cEncryption.Decrypt_MSS(cStrings.sysMiddle(sPass, "ENCRYPTED:".Length), cDatabase.sEncryptionPassword, "<ENCRYPTION_KEY>", out sPassword, out sMsg);
                else
                    sPassword = sPass;
                // The call passes this by ref, which requires an assignable variable, so a null
                // local is supplied.
                Interop.StdBE900.StdBETransaccao aTransaccao = null;

                string sInstancia = cDatabase.pGetParValue("CFGPriInstancia");
                // An empty instance parameter falls back to the instance name "DEFAULT".
                if (sInstancia == "")
                    sInstancia = "DEFAULT";
                bool bIntegraContabTrans = true;

                // CFGERPVersion equal to "1" opens the company on the tpProfissional platform. Any
                // other value, including an empty one, opens it on tpEmpresarial.
                if (cDatabase.pGetParValue("CFGERPVersion") == "1")
                {
                    PrimaveraApp.AbreEmpresaTrabalho(Interop.StdBE900.EnumTipoPlataforma.tpProfissional, sEmpresa, sUser, sPassword, ref aTransaccao, sInstancia, bIntegraContabTrans);
                }
                else
                {
                    PrimaveraApp.AbreEmpresaTrabalho(Interop.StdBE900.EnumTipoPlataforma.tpEmpresarial, sEmpresa, sUser, sPassword, ref aTransaccao, sInstancia, bIntegraContabTrans);
                }
            }
            catch (Exception ex)
            {
                sMsg = "Abrir empresa : " + ex.Message;
                // The same false result covers bad credentials, an unknown company and a failed
                // parameter read, told apart only by the exception text after "Abrir empresa : ".
                return false;
            }

            return true;
        }

        /// <summary>
        /// Closes the open company and clears the shared reference. When PrimaveraApp is already
        /// null nothing happens, so a second call is a no-op.
        /// </summary>
        public static void pDisposeAPI()
        {
            if (PrimaveraApp != null)
            {
                PrimaveraApp.FechaEmpresaTrabalho();
                PrimaveraApp = null;
            }
        }

        /// <summary>
        /// Upserts one customer-layout row. CLITIP "C" goes to the commercial customer list and "P"
        /// to the CRM external-entity list, both keyed by CLICOD. A CLITIP other than C or P
        /// (compared case-insensitively) opens and commits an empty transaction and returns true.
        /// drCurrentSalesman is passed in but not read by this method.
        /// </summary>
        public static bool pCliente(DataRow dtCLI, DataRow drCurrentSalesman, cSQLiteDatabase srv_database, string sMSSProductVersion, out string sMsg)
        {
            sMsg = "";

            // When CFGNaoIntegraProspects is "1", rows whose CLITIP is exactly upper-case "P"
            // return success without touching the ERP. The caller therefore treats them as
            // integrated.
            if (dtCLI["CLITIP"].ToString() == "P" && cDatabase.pGetParValue("CFGNaoIntegraProspects") == "1")
                return true;

            Interop.GcpBE900.GcpBECliente objCli = null;
            Interop.CrmBE900.CrmBEEntidadeExterna objex = null;
            try
            {
                // Everything up to TerminaTransaccao is one ERP transaction. The catch undoes it,
                // so a failure in any setter or in the user-field mapping leaves no partially
                // written customer.
                PrimaveraApp.IniciaTransaccao();
                bool bEdita = false;
                if (dtCLI["CLITIP"].ToString().ToUpper() == "C")
                {
                    // sID is a scratch string reused as the ref argument for most setters below,
                    // because those COM setters take strings by reference.
                    string sID = dtCLI["CLICOD"].ToString();
                    // Only a new customer gets its code, its salesman and an optional creation
                    // date. An existing customer is loaded with Edita and keeps the salesman and
                    // creation date it already has.
                    if (!PrimaveraApp.Comercial.Clientes.Existe(sID))
                    {
                        objCli = (Interop.GcpBE900.GcpBECliente)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("61ADA11D-1C0E-4CA8-AAFB-31DC4BF4B478")));
                        objCli.set_Cliente(ref sID);
                        // CLIACL packs several values separated by cStrings.sMSSSEPACL. Piece 10
                        // is the salesman, with any cStrings.sMSSETX character removed. The same
                        // extract-and-strip pattern reads pieces 9, 12 and 4 further down.
                        sID = cStrings.sysExtractString(dtCLI["CLIACL"].ToString(), 10, cStrings.sMSSSEPACL).Replace(cStrings.sMSSETX.ToString(), "");
                        objCli.set_Vendedor(ref sID);
                        // Piece 9 of CLIACL equal to "A" sets the ERP creation date from CLIDTC
                        // and CLIHRC, concatenated and parsed as one date-time. Otherwise the
                        // ERP's own creation date is left in place.
                        if (cStrings.sysExtractString(dtCLI["CLIACL"].ToString(), 9, cStrings.sMSSSEPACL).Replace(cStrings.sMSSETX.ToString(), "") == "A")
                        {
                            objCli.set_DataCriacao(cConversions.sysMSSDateTimeToDateTime(dtCLI["CLIDTC"].ToString() + dtCLI["CLIHRC"].ToString()));
                        }
                    }
                    else
                    {
                        // bEdita is set only in this branch. It later decides whether the
                        // last-update timestamp is written.
                        objCli = PrimaveraApp.Comercial.Clientes.Edita(sID);
                        bEdita = true;
                    }
                    sID = dtCLI["CLICVD"].ToString();
                    objCli.set_CondPag(ref sID);
                    sID = dtCLI["CLIPAI"].ToString();
                    objCli.set_Pais(ref sID);
                    // The currency always comes from the company's base currency, never from the
                    // row.
                    sID = PrimaveraApp.Contexto.MoedaBase;
                    objCli.set_Moeda(ref sID);
                    sID = dtCLI["CLINOM"].ToString();
                    objCli.set_NomeFiscal(ref sID);
                    // CLINOM fills both the fiscal name and the display name. A non-empty CLINM2
                    // then replaces only the display name, so the fiscal name stays CLINOM.
                    objCli.set_Nome(ref sID);
                    sID = dtCLI["CLINM2"].ToString();
                    if (sID != "")
                        objCli.set_Nome(ref sID);
                    sID = dtCLI["CLIMOR"].ToString();
                    objCli.set_Morada(ref sID);
                    sID = dtCLI["CLILOC"].ToString();
                    objCli.set_Localidade(ref sID);
                    // CLILOC is written both as the locality and as the postal-code locality.
                    objCli.set_LocalidadeCodigoPostal(ref sID);
                    sID = dtCLI["CLICPT"].ToString();
                    objCli.set_CodigoPostal(ref sID);
                    sID = dtCLI["CLITEL"].ToString();
                    objCli.set_Telefone(ref sID);
                    sID = dtCLI["CLIFAX"].ToString();
                    objCli.set_Fax(ref sID);
                    sID = dtCLI["CLITLM"].ToString();
                    objCli.set_Telefone2(ref sID);
                    sID = dtCLI["CLINCT"].ToString();
                    objCli.set_NumContribuinte(ref sID);
                    // Piece 12 of CLIACL becomes the web address and is written even when empty.
                    sID = cStrings.sysExtractString(dtCLI["CLIACL"].ToString(), 12, cStrings.sMSSSEPACL).Replace(cStrings.sMSSETX.ToString(), "");
                    objCli.set_EnderecoWeb(ref sID);

                    var iLinhaPrecos = int.Parse(dtCLI["CLIPRC"].ToString()) - 1;
                    if (iLinhaPrecos < 0) iLinhaPrecos = 0;
                    sID = iLinhaPrecos.ToString();
                    objCli.set_LinhaPrecos(ref sID);
                    sID = dtCLI["CLITDC"].ToString();
                    // CLITDC is parsed with float.Parse under the current culture. An empty value
                    // throws and rolls back the record.
                    objCli.set_Desconto(float.Parse(sID));
                    sID = dtCLI["CLIZON"].ToString();
                    // Zone and notes are written only when non-empty, so editing a customer never
                    // blanks an existing ERP zone or notes.
                    if (sID != null && sID != "")
                    {
                        objCli.set_Zona(ref sID);
                    }
                    sID = dtCLI["CLIOBS"].ToString();
                    if (sID != null && sID != "")
                    {
                        objCli.set_Observacoes(ref sID);
                    }
                    // Piece 4 of CLIACL equal to "S" turns ActividadeEmpresarial on. Any other
                    // value leaves the current flag as it is rather than clearing it.
                    if (cStrings.sysExtractString(dtCLI["CLIACL"].ToString(), 4, cStrings.sMSSSEPACL).Replace(cStrings.sMSSETX.ToString(), "") == "S")
                        objCli.ActividadeEmpresarial = true;

                    // CLIREQ "S" sets SujeitoRecargo. Other values do not reset the flag on an
                    // existing customer.
                    if (dtCLI["CLIREQ"].ToString() == "S")
                        objCli.set_SujeitoRecargo(true);

                    // objCpUser starts as an empty collection and receives the mapped fields,
                    // while objCpUserDef is the entity's current collection, read only to find
                    // date-typed fields. The new collection is assigned only when the mapping
                    // returned true and it holds items.
                    Interop.StdBE900.StdBECampos objCpUser = (Interop.StdBE900.StdBECampos)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("85053DDA-5A04-42DD-A8E9-6A5A68C8D593")));
                    Interop.StdBE900.StdBECampos objCpUserDef = objCli.get_CamposUtil();
                    if (PreencheCamposUtilizador(dtCLI, ref objCpUser, objCpUserDef, "CLI", srv_database, sMSSProductVersion, out sMsg))
                    {
                        if (objCpUser.NumItens > 0)
                            objCli.set_CamposUtil(ref objCpUser);
                    }
                    // PreencheCamposUtilizador reports errors through sMsg instead of throwing.
                    // The message is rethrown here so that it reaches the catch and the
                    // transaction is rolled back.
                    if (sMsg != "")
                        throw new Exception(sMsg);

                    // Only edited customers get DataUltimaActualizacao stamped with the local
                    // clock. New ones rely on the ERP's defaults.
                    if (bEdita)
                        objCli.set_DataUltimaActualizacao(System.DateTime.Now);

                    // The save runs inside the open transaction, so the record becomes visible
                    // only after TerminaTransaccao.
                    PrimaveraApp.Comercial.Clientes.Actualiza(objCli);
                }
                else if (dtCLI["CLITIP"].ToString().ToUpper() == "P")
                {
                    string sID = dtCLI["CLICOD"].ToString();
                    // A "P." prefix in any letter case is stripped before the lookup. Substring(0,
                    // 2) throws for codes shorter than two characters, which ends in the catch and
                    // a rollback.
                    if (sID.Substring(0, 2).ToUpper() == "P.") sID = sID.Substring(2, sID.Length - 2);
                    if (!PrimaveraApp.CRM.EntidadesExternas.Existe(sID))
                    {
                        objex = (Interop.CrmBE900.CrmBEEntidadeExterna)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("305BD618-9629-4DFA-AA36-41074C58D285")));
                        objex.set_Entidade(ref sID);
                        // New entities are marked as potential customers and active. As with
                        // customers, the salesman from piece 10 of CLIACL is set only on creation.
                        objex.set_PotencialCliente(true);
                        objex.set_Activo(true);
                        if (cStrings.sysExtractString(dtCLI["CLIACL"].ToString(), 9, cStrings.sMSSSEPACL).Replace(cStrings.sMSSETX.ToString(), "") == "A")
                        {
                            objex.set_DataCriacao(cConversions.sysMSSDateTimeToDateTime(dtCLI["CLIDTC"].ToString() + dtCLI["CLIHRC"].ToString()));
                        }
                        sID = cStrings.sysExtractString(dtCLI["CLIACL"].ToString(), 10, cStrings.sMSSSEPACL).Replace(cStrings.sMSSETX.ToString(), "");
                        objex.set_Vendedor(ref sID);
                    }
                    else
                    {
                        objex = PrimaveraApp.CRM.EntidadesExternas.Edita(sID);
                        bEdita = true;
                    }
                    sID = dtCLI["CLINOM"].ToString();
                    objex.set_Nome(ref sID);
                    sID = dtCLI["CLIMOR"].ToString();
                    objex.set_Morada(ref sID);
                    sID = dtCLI["CLILOC"].ToString();
                    objex.set_Localidade(ref sID);
                    // CLILOC again feeds both the locality and the postal-code locality.
                    objex.set_CodPostalLocal(ref sID);
                    sID = dtCLI["CLICPT"].ToString();
                    objex.set_CodPostal(ref sID);
                    sID = dtCLI["CLITEL"].ToString();
                    objex.set_Telefone(ref sID);
                    sID = dtCLI["CLITLM"].ToString();
                    objex.set_Telemovel(ref sID);
                    sID = dtCLI["CLIFAX"].ToString();
                    objex.set_Fax(ref sID);
                    sID = dtCLI["CLIEML"].ToString();
                    objex.set_Email(ref sID);
                    sID = dtCLI["CLIPAI"].ToString();
                    objex.set_Pais(ref sID);
                    sID = dtCLI["CLINCT"].ToString();
                    objex.set_NumContrib(ref sID);
                    sID = cStrings.sysExtractString(dtCLI["CLIACL"].ToString(), 12, cStrings.sMSSSEPACL).Replace(cStrings.sMSSETX.ToString(), "");
                    objex.set_EnderecoWeb(ref sID);
                    sID = dtCLI["CLIZON"].ToString();
                    if (sID != null && sID != "")
                    {
                        objex.set_Zona(ref sID);
                    }

                    // The market type is "1" when CLIPAI is set and that country's IntrastatPais
                    // attribute in the ERP differs from "PT", otherwise "0". For example, a
                    // country whose attribute is "ES" gives "1", while an empty CLIPAI gives "0"
                    // without any lookup.
                    if (dtCLI["CLIPAI"].ToString() != "" && PrimaveraApp.Comercial.Paises.DaValorAtributo(dtCLI["CLIPAI"].ToString(), "IntrastatPais") != "PT")
                        objex.set_TipoMercado("1");
                    else
                        objex.set_TipoMercado("0");

                    Interop.StdBE900.StdBECampos objCpUser = (Interop.StdBE900.StdBECampos)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("85053DDA-5A04-42DD-A8E9-6A5A68C8D593")));
                    Interop.StdBE900.StdBECampos objCpUserDef = objex.get_CamposUtil();
                    if (PreencheCamposUtilizador(dtCLI, ref objCpUser, objCpUserDef, "CLI", srv_database, sMSSProductVersion, out sMsg))
                    {
                        if (objCpUser.NumItens > 0)
                            objex.set_CamposUtil(ref objCpUser);
                    }
                    if (sMsg != "")
                        throw new Exception(sMsg);

                    // As for customers, only an edited entity gets its last-update timestamp set.
                    if (bEdita)
                        objex.set_DataUltAct(System.DateTime.Now);

                    // External entities are saved through the by-ref Actualiza overload, unlike
                    // commercial customers.
                    PrimaveraApp.CRM.EntidadesExternas.Actualiza(ref objex);
                }

                PrimaveraApp.TerminaTransaccao();
                // sMsg is already empty here, because any mapping message would have thrown above.
                // Clearing it keeps the return value tied to reaching this point.
                sMsg = "";
            }
            catch (Exception ex)
            {
                sMsg = ex.Message;
                // The rollback runs after the message has been captured. If DesfazTransaccao
                // itself throws, that exception leaves the method instead of being returned in
                // sMsg.
                PrimaveraApp.DesfazTransaccao();
            }
            finally
            {
                // Only objCli is cleared here. objex simply goes out of scope when the method
                // returns.
                objCli = null;
            }

            // True exactly when the try block ran to the end without an exception.
            return sMsg == "";
        }

        /// <summary>
        /// Upserts a customer's alternative address. The key is entity type "C", customer code
        /// LCECOD and the first five characters of LCELCE, taken with sysLeft; for example, LCELCE
        /// "ARMAZEM1" is stored under "ARMAZ". drCurrentSalesman is not read.
        /// </summary>
        public static bool pLocaisEntrega(DataRow dtLCE, DataRow drCurrentSalesman, cSQLiteDatabase srv_database, string sMSSProductVersion, out string sMsg)
        {
            sMsg = "";

            Interop.GcpBE900.GcpBEMoradaAlternativa objMA = null;
            try
            {
                PrimaveraApp.IniciaTransaccao();
                string sLocalEntrega = cStrings.sysLeft(dtLCE["LCELCE"].ToString(), 5);

                // The existence check and Edita use the same three-part key. Two LCELCE values
                // that share their first five characters therefore map to the same ERP address,
                // and the later row overwrites the earlier one.
                if (!PrimaveraApp.Comercial.MoradasAlternativas.Existe("C", dtLCE["LCECOD"].ToString(), sLocalEntrega))
                {
                    objMA = (Interop.GcpBE900.GcpBEMoradaAlternativa)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("8270ED31-5E9C-4DCE-965B-12A9682870D5")));
                    objMA.set_MoradaAlternativa(sLocalEntrega);
                    objMA.set_Entidade(dtLCE["LCECOD"].ToString());
                    objMA.TipoEntidade = "C";
                }
                else
                    objMA = PrimaveraApp.Comercial.MoradasAlternativas.Edita("C", dtLCE["LCECOD"].ToString(), sLocalEntrega);

                // All address fields are overwritten from the row, including with empty strings.
                // LCELOC also fills LocalidadeCodigoPostal.
                objMA.set_Morada(dtLCE["LCEMOR"].ToString());
                objMA.set_Localidade(dtLCE["LCELOC"].ToString());
                objMA.set_CodigoPostal(dtLCE["LCECPT"].ToString());
                objMA.set_LocalidadeCodigoPostal(dtLCE["LCELOC"].ToString());
                objMA.set_Telefone(dtLCE["LCETEL"].ToString());
                objMA.set_Pais(dtLCE["LCEPAI"].ToString());

                Interop.StdBE900.StdBECampos objCpUser = (Interop.StdBE900.StdBECampos)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("85053DDA-5A04-42DD-A8E9-6A5A68C8D593")));
                Interop.StdBE900.StdBECampos objCpUserDef = objMA.get_CamposUtil();
                // The "LCE" table name selects the field mappings defined for delivery-address
                // rows.
                if (PreencheCamposUtilizador(dtLCE, ref objCpUser, objCpUserDef, "LCE", srv_database, sMSSProductVersion, out sMsg))
                {
                    if (objCpUser.NumItens > 0)
                        objMA.set_CamposUtil(ref objCpUser);
                }
                if (sMsg != "")
                    throw new Exception(sMsg);
                
                // The save and the commit run in sequence inside the try, so a save error skips
                // the commit and rolls back.
                PrimaveraApp.Comercial.MoradasAlternativas.Actualiza(objMA);

                PrimaveraApp.TerminaTransaccao();
                sMsg = "";
            }
            catch (Exception ex)
            {
                sMsg = ex.Message;
                PrimaveraApp.DesfazTransaccao();
            }
            finally
            {
                objMA = null;
            }

            return sMsg == "";
        }

        /// <summary>
        /// Upserts a CRM contact identified by CNTCID and links it to customer CNTCLI under contact
        /// type "MSS". Its entity and note lines are rebuilt from the row on every call, so
        /// repeated integration does not accumulate duplicate lines.
        /// </summary>
        public static bool pContactos(DataRow dtCNT, DataRow drCurrentSalesman, cSQLiteDatabase srv_database, string sMSSProductVersion, out string sMsg)
        {
            sMsg = "";

            Interop.CrmBE900.CrmBEContacto objCnt = null;
            Interop.CrmBE900.CrmBELinhasContactoNota objLNots = null;
            Interop.CrmBE900.CrmBELinhaContactoNota objLNot = null;
            Interop.CrmBE900.CrmBELinhasContactoEntidade objLEnts = null;
            Interop.CrmBE900.CrmBELinhaContactoEntidade objLEnt = null;
            Interop.CrmBE900.CrmBETipoContacto objTpCont = null;

            string sIDLE = "";
            bool bEdita = false;
            try
            {
                PrimaveraApp.IniciaTransaccao();
                string sContactID = dtCNT["CNTCID"].ToString();
                // IDs shorter than 36 characters are expanded to 36. The result is "0000", then
                // pieces of 5, 4, 4, 4 and 5 characters taken from CNTCID with sysLeft, sysMiddle
                // and sysRight, separated by three dashes, then "0000000" (4+5+4+1+4+1+4+1+5+7 =
                // 36). A CNTCID of 36 characters or more is used unchanged.
                if (dtCNT["CNTCID"].ToString().Length < 36)
                {
                    sContactID = "0000" + cStrings.sysLeft(dtCNT["CNTCID"].ToString(), 5);
                    sContactID = sContactID + cStrings.sysMiddle(dtCNT["CNTCID"].ToString(), 5, 4) + "-";
                    sContactID = sContactID + cStrings.sysMiddle(dtCNT["CNTCID"].ToString(), 9, 4) + "-";
                    sContactID = sContactID + cStrings.sysMiddle(dtCNT["CNTCID"].ToString(), 13, 4) + "-";
                    sContactID = sContactID + cStrings.sysRight(dtCNT["CNTCID"].ToString(), 5) + "0000000";
                } 
                // ExisteID takes the ID by ref. A missing contact is created under the computed
                // ID; an existing one is opened with EditaID and marked as edited.
                if (!PrimaveraApp.CRM.Contactos.ExisteID(ref sContactID))
                {
                    objCnt = (Interop.CrmBE900.CrmBEContacto)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("3F7AB66D-600A-4F36-994D-A3E1ECCB644C")));
                    string sName = dtCNT["CNTCLI"].ToString();
                    // The contact code is CNTCLI followed by CNTNOM, shortened from the right to
                    // 15 characters in total. For example, CNTCLI "C001" and CNTNOM "Accounts
                    // Office" add up to 19, so CNTNOM keeps 15 - 4 = 11 characters and the code
                    // becomes "C001Accounts Of". The code is set only on creation.
                    if ((dtCNT["CNTCLI"].ToString() + dtCNT["CNTNOM"].ToString()).Length > 15)
                        sName = sName + cStrings.sysLeft(dtCNT["CNTNOM"].ToString(), dtCNT["CNTNOM"].ToString().Length - ((dtCNT["CNTCLI"].ToString() + dtCNT["CNTNOM"].ToString()).Length - 15));
                    else
                        sName = sName + dtCNT["CNTNOM"].ToString();
                    objCnt.set_Contacto(ref sName);
                    objCnt.set_ID(ref sContactID);
                    // sIDLE holds the contact's ID as the object reports it. It links the entity
                    // line and the note lines built below to this contact.
                    sIDLE = objCnt.get_ID();
                }
                else
                {
                    objCnt = PrimaveraApp.CRM.Contactos.EditaID(sContactID);
                    sIDLE = objCnt.get_ID();
                    bEdita = true;
                }
                // Name, phones and email are overwritten on both create and edit, including with
                // empty values.
                objCnt.set_PrimeiroNome(dtCNT["CNTNOM"].ToString());
                objCnt.set_Telefone(dtCNT["CNTTEL"].ToString());
                objCnt.set_Telemovel(dtCNT["CNTTLM"].ToString());
                objCnt.set_Fax(dtCNT["CNTFAX"].ToString());
                objCnt.set_Email(dtCNT["CNTEML"].ToString());

                // A CNTANI of exactly four characters is read as month (first two) and day (last
                // two). The stored birth year is kept, or replaced by the current year when it is
                // below 1900. The date is rewritten only when the month or the day differs, so
                // re-sending the same anniversary leaves the stored date as it is.
                if (dtCNT["CNTANI"].ToString().Length == 4)
                {
                    System.DateTime dtAni = objCnt.get_DataNascimento();
                    int iAno = dtAni.Year;
                    if (iAno < 1900)
                        iAno = System.DateTime.Now.Year;
                    int iMes = dtAni.Month;
                    int iDia = dtAni.Day;
                    if (iMes != cConversions.sysStringToInt(cStrings.sysLeft(dtCNT["CNTANI"].ToString(), 2)) ||
                        iDia != cConversions.sysStringToInt(cStrings.sysRight(dtCNT["CNTANI"].ToString(), 2)))
                    {
                        objCnt.set_DataNascimento(cConversions.sysMSSDateToDateTime(iAno.ToString() + dtCNT["CNTANI"].ToString()));
                    }
                }

                // A new collection with a single entity line replaces the contact's lines. On edit
                // the old lines are removed first, so any other entity links on this contact are
                // dropped.
                objLEnts = (Interop.CrmBE900.CrmBELinhasContactoEntidade)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("C4D033BC-B55A-4896-8AA3-266E7C32A519")));
                objLEnt = (Interop.CrmBE900.CrmBELinhaContactoEntidade)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("FF31C77F-4748-4504-A141-0EB7C40DDBCD")));
                if (bEdita)
                    objCnt.get_LinhasEntidade().RemoveTodos();
                objLEnt.set_TipoEntidade("C");
                objLEnt.set_Entidade(dtCNT["CNTCLI"].ToString());
                objLEnt.set_Cargo(dtCNT["CNTCRG"].ToString());
                objLEnt.set_Email(dtCNT["CNTEML"].ToString());
                // CriadoPor records cDatabase.sUser after the "User MSS - " prefix.
                objLEnt.set_CriadoPor("User MSS - " + cDatabase.sUser);

                // The "MSS" contact type is created on first use, enabled for customers, so the
                // line can refer to it. It is part of the same transaction and disappears again if
                // the contact fails to save.
                if (!PrimaveraApp.CRM.TiposContacto.Existe("MSS"))
                {
                    objTpCont = (Interop.CrmBE900.CrmBETipoContacto)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("A933091E-F2E3-4D7B-B59B-98CF9575402B")));
                    objTpCont.set_Clientes(true);
                    objTpCont.set_Descricao("MSS");
                    objTpCont.set_TipoContacto("MSS");
                    PrimaveraApp.CRM.TiposContacto.Actualiza(objTpCont, "");
                }

                objLEnt.set_TipoContacto("MSS");
                objLEnt.set_IDContacto(sIDLE);
                // The line is added to the new collection before that collection is assigned to
                // the contact.
                objLEnts.Insere(ref objLEnt);
                objCnt.set_LinhasEntidade(objLEnts);

                // Notes are rebuilt the same way: on edit the old ones are removed. Then at most
                // two lines are added, "HOBBY" from CNTHOB and "OBSERVACOES" from CNTOBS, each
                // skipped when its column is empty.
                objLNots = (Interop.CrmBE900.CrmBELinhasContactoNota)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("06D27C63-7BA9-495F-BD8D-FDD62B59452E")));
                if (bEdita)
                    objCnt.get_LinhasNota().RemoveTodos();
                if (dtCNT["CNTHOB"].ToString() != "")
                {
                    objLNot = (Interop.CrmBE900.CrmBELinhaContactoNota)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("88BABB8E-6016-456C-8B89-D776EAB721F6")));
                    objLNot.set_Resumo("HOBBY");
                    objLNot.set_Descricao(dtCNT["CNTHOB"].ToString());
                    objLNot.set_IDContacto(sIDLE);
                    // Every note gets a fresh ID from the platform's CriaGuid, so each rebuild
                    // produces new note IDs.
                    objLNot.set_ID(PrimaveraApp.DSO.Plat.FuncoesGlobais.CriaGuid(true));
                    objLNot.set_DataCriacao(System.DateTime.Now);
                    objLNots.Insere(ref objLNot);
                    objLNot = null;
                }
                if (dtCNT["CNTOBS"].ToString() != "")
                {
                    objLNot = (Interop.CrmBE900.CrmBELinhaContactoNota)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("88BABB8E-6016-456C-8B89-D776EAB721F6")));
                    objLNot.set_Resumo("OBSERVACOES");
                    objLNot.set_Descricao(dtCNT["CNTOBS"].ToString());
                    objLNot.set_IDContacto(sIDLE);
                    objLNot.set_ID(PrimaveraApp.DSO.Plat.FuncoesGlobais.CriaGuid(true));
                    objLNot.set_DataCriacao(System.DateTime.Now);
                    objLNots.Insere(ref objLNot);
                }
                objCnt.set_LinhasNota(objLNots);

                Interop.StdBE900.StdBECampos objCpUser = (Interop.StdBE900.StdBECampos)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("85053DDA-5A04-42DD-A8E9-6A5A68C8D593")));
                Interop.StdBE900.StdBECampos objCpUserDef = objCnt.get_CamposUtil();
                // The "CNT" table name selects the field mappings defined for contact rows.
                if (PreencheCamposUtilizador(dtCNT, ref objCpUser, objCpUserDef, "CNT", srv_database, sMSSProductVersion,out sMsg))
                {
                    if (objCpUser.NumItens > 0)
                        objCnt.set_CamposUtil(ref objCpUser);
                } 
                if (sMsg != "")
                    throw new Exception(sMsg);

                // The contact is saved by ref, and the commit covers the contact, its rebuilt
                // lines and any contact type created above.
                PrimaveraApp.CRM.Contactos.Actualiza(ref objCnt);
                PrimaveraApp.TerminaTransaccao();
                sMsg = "";
            }
            catch (Exception ex)
            {
                sMsg = ex.Message;
                PrimaveraApp.DesfazTransaccao();
            }
            finally
            {
                // All COM references are cleared whether the call succeeded or failed.
                objCnt = null;
                objLNots = null;
                objLNot = null;
                objLEnts = null;
                objLEnt = null;
                objTpCont = null;
            }

            return sMsg == "";
        }

        /// <summary>
        /// When CFGPriIntDocCliBlockUserField names a field, sets that field to 1 as a bit on the
        /// given sales document. It does this by assigning a new collection holding only that
        /// field. An empty parameter leaves the document untouched. No transaction is opened here,
        /// and errors only set sMsg.
        /// </summary>
        public static void CamposUtilDocDesbloqueados(Interop.GcpBE900.GcpBEDocumentoVenda PriDoc, out string sMsg)
        {
            string sBlockUserField = "";
            sMsg = "";
            try
            {
                sBlockUserField = cDatabase.pGetParValue("CFGPriIntDocCliBlockUserField");
                if (sBlockUserField != "")
                {
                    Interop.StdBE900.StdBECampo objCpUser = null;
                    // A fresh collection is used rather than the document's own, so the assignment
                    // below carries just the one field.
                    Interop.StdBE900.StdBECampos objCpUserDef = (Interop.StdBE900.StdBECampos)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("85053DDA-5A04-42DD-A8E9-6A5A68C8D593")));
                    objCpUser = (Interop.StdBE900.StdBECampo)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("2AD406AA-DFD1-446F-8580-D529DF14683E")));
                    objCpUser.Nome = sBlockUserField;
                    objCpUser.Tipo = Interop.StdBE900.EnumTipoCampo.tcBit;
                    objCpUser.Valor = 1;
                    objCpUserDef.Insere(ref objCpUser);
                    // The collection always holds the inserted field at this point. The count
                    // check mirrors the other callers.
                    if (objCpUserDef.NumItens > 0)
                        PriDoc.set_CamposUtil(ref objCpUserDef);
                    objCpUser = null;
                }
            }
            catch (Exception ex)
            {
                // Errors are returned only through sMsg. The caller must check sMsg, since there
                // is no return value.
                sMsg = ex.Message;
            }
        }

        /// <summary>
        /// Forwards to the overload with an extra trailing argument, passing null for it.
        /// </summary>
        public static bool pDocTesouraria(Interop.GcpBE900.GcpBEDocumentoLiq mDocLiq, DataRow dtCab, DataRow[] dtPag, DataRow drCurrentSalesman, out string sMsg)
        {
            return pDocTesouraria(mDocLiq, dtCab, dtPag, drCurrentSalesman, out sMsg, null);
        }

        /// <summary>
        /// Same forwarding for transfer documents, again passing null as the extra argument.
        /// </summary>
        public static bool pDocTesourariaTrans(Interop.GcpBE900.GcpBEDocumentoTransf mDocLiq, DataRow dtCab, DataRow[] dtPag, DataRow drCurrentSalesman, out string sMsg)
        {
            return pDocTesourariaTrans(mDocLiq, dtCab, dtPag, drCurrentSalesman, out sMsg, null);
        }

        /// <summary>
        /// Upserts a supplier from a row in the customer column layout (CLI columns). The same
        /// "CLI" user-field mappings as for customers are used.
        /// </summary>
        public static bool pFornecedor(DataRow dtCLI, DataRow drCurrentSalesman, cSQLiteDatabase srv_database, string sMSSProductVersion, out string sMsg)
        {
            sMsg = "";

            Interop.GcpBE900.GcpBEFornecedor objForn = null;

            try
            {
                PrimaveraApp.IniciaTransaccao();
                string sID = dtCLI["CLICOD"].ToString();
                // An "F." prefix in any letter case is stripped from CLICOD. The two-character
                // Substring throws on shorter codes, which rolls the record back.
                if (sID.Substring(0, 2).ToUpper() == "F.") sID = sID.Substring(2, sID.Length - 2);
                if (!PrimaveraApp.Comercial.Fornecedores.Existe(sID))
                {
                    objForn = (Interop.GcpBE900.GcpBEFornecedor)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("6DB88A8B-33E8-4FF8-A4AD-F300C0591F39")));
                    objForn.set_Fornecedor(ref sID);
                }
                else
                    objForn = PrimaveraApp.Comercial.Fornecedores.Edita(sID);
                // Unlike customers, every supplier field is overwritten on both create and edit,
                // and the currency always comes from the company base currency.
                sID = dtCLI["CLICVD"].ToString();
                objForn.set_CondPag(ref sID);
                sID = dtCLI["CLIPAI"].ToString();
                objForn.set_Pais(ref sID);
                sID = PrimaveraApp.Contexto.MoedaBase;
                objForn.set_Moeda(ref sID);
                sID = dtCLI["CLINOM"].ToString();
                objForn.set_Nome(ref sID);
                sID = dtCLI["CLIMOR"].ToString();
                objForn.set_Morada(ref sID);
                sID = dtCLI["CLILOC"].ToString();
                objForn.set_Localidade(ref sID);
                objForn.set_LocalidadeCodigoPostal(ref sID);
                sID = dtCLI["CLICPT"].ToString();
                objForn.set_CodigoPostal(ref sID);
                sID = dtCLI["CLITEL"].ToString();
                objForn.set_Telefone(ref sID);
                sID = dtCLI["CLIFAX"].ToString();
                objForn.set_Fax(ref sID);
                sID = dtCLI["CLINCT"].ToString();
                objForn.set_NumContribuinte(ref sID);
                // CLITDC is parsed with float.Parse; this setter takes the value by ref, hence the
                // local variable.
                var fTDCF =  float.Parse(dtCLI["CLITDC"].ToString());
                objForn.set_Desconto(ref fTDCF);
                sID = cStrings.sysExtractString(dtCLI["CLIACL"].ToString(), 12, cStrings.sMSSSEPACL).Replace(cStrings.sMSSETX.ToString(), "");
                objForn.set_EnderecoWeb(ref sID);

                Interop.StdBE900.StdBECampos objCpUser = (Interop.StdBE900.StdBECampos)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("85053DDA-5A04-42DD-A8E9-6A5A68C8D593")));
                Interop.StdBE900.StdBECampos objCpUserDef = objForn.get_CamposUtil();
                if (PreencheCamposUtilizador(dtCLI, ref objCpUser, objCpUserDef, "CLI", srv_database, sMSSProductVersion, out sMsg))
                {
                    if (objCpUser.NumItens > 0)
                        objForn.set_CamposUtil(ref objCpUser);
                }
                if (sMsg != "")
                    throw new Exception(sMsg);

                // The save, the commit and the clearing of sMsg happen in this order, so a save
                // error leaves the commit unexecuted.
                PrimaveraApp.Comercial.Fornecedores.Actualiza(objForn);
                PrimaveraApp.TerminaTransaccao();
                sMsg = "";
            }
            catch (Exception ex)
            {
                sMsg = ex.Message;
                PrimaveraApp.DesfazTransaccao();
            }
            finally
            {
                objForn = null;
            }

            return sMsg == "";
        }

        /// <summary>
        /// Records one visit row as a new CRM activity; nothing here looks up an existing one. The
        /// activity type is RTVTPV, created from dtMTV when missing. Start and end come from dtVIS
        /// or from the visit's own date and time. The description joins the visit text, the
        /// answered questions and the GPS coordinates.
        /// </summary>
        public static bool pVisitas(DataRow dtRTV, System.Data.DataTable dtVIS, DataRow drCurrentSalesman, System.Data.DataTable dtMVD, System.Data.DataTable dtMTV, int iTerminal, cSQLiteDatabase srv_database, string sMSSProductVersion, out string sMsg)
        {
            // btransaccao makes the rollback conditional. The two COM objects are created before
            // the transaction starts, so a failure there must not call DesfazTransaccao.
            bool btransaccao = false;
            sMsg = "";

            try
            {
                Interop.CrmBE900.CrmBEActividade objActv = (Interop.CrmBE900.CrmBEActividade)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("97B9AD4C-399C-4FDE-916C-1F0718DFDCFA")));
                Interop.CrmBE900.CrmBETipoActividade objTpActv = (Interop.CrmBE900.CrmBETipoActividade)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("5BD91982-5FA8-4EE6-BBC8-1473D2879A34")));
             
                PrimaveraApp.IniciaTransaccao();
                btransaccao = true;
                // A fresh activity: not in edit mode, priority "1", state "0".
                objActv.set_EmModoEdicao(false);
                objActv.set_Prioridade("1");
                objActv.set_Estado("0");
                // A missing activity type is created with RTVTPV as its code and the description
                // found in dtMTV. In both cases it is then re-read with Edita, because its ID is
                // needed for the activity.
                if (!PrimaveraApp.CRM.TiposActividade.Existe(dtRTV["RTVTPV"].ToString()))
                {
                    objTpActv.set_TipoActividade(dtRTV["RTVTPV"].ToString());
                    objTpActv.set_Descricao(pGetVisitaValue(dtRTV["RTVTPV"].ToString(), dtMTV, iTerminal));
                    PrimaveraApp.CRM.TiposActividade.Actualiza(objTpActv);
                }
                objTpActv = PrimaveraApp.CRM.TiposActividade.Edita(dtRTV["RTVTPV"].ToString());
                string sIDTipoActividade = objTpActv.get_ID();
                objActv.set_IDTipoActividade(ref sIDTipoActividade);
                objActv.set_Resumo(objTpActv.get_Descricao());
                // Column 1 of the salesman row is used as both the responsible user and the
                // creator.
                string sUsr = drCurrentSalesman[1].ToString();
                objActv.set_Utilizador(ref sUsr);
                objActv.set_CriadoPor(ref sUsr);

                string sCliPros = dtRTV["RTVCLI"].ToString();
                string sCampo, sCondicao;

                // An empty RTVCLI leaves the activity without a main entity. Otherwise piece 7 of
                // RTVACL picks the entity type: empty or "C" gives "C", "P" gives "X" with "P."
                // stripped, and "F" gives "F" with "F." stripped. Any other value sets no type but
                // still sets the entity code.
                if (sCliPros != "")
                {
                    string sFromTable = cStrings.sysExtractString(dtRTV["RTVACL"].ToString(), 7, cStrings.sMSSSEPACL);

                    if (sFromTable == "")
                    {
                        objActv.set_TipoEntidadePrincipal("C");
                    }
                    else
                    {
                        switch (sFromTable)
                        {
                            case "C":
                                objActv.set_TipoEntidadePrincipal("C");
                                break;
                            case "P":
                                objActv.set_TipoEntidadePrincipal("X");
                                if (sCliPros.Substring(0, 2).ToUpper() == "P.") sCliPros = sCliPros.Substring(2, sCliPros.Length - 2);
                                break;
                            case "F":
                                objActv.set_TipoEntidadePrincipal("F");
                                if (sCliPros.Substring(0, 2).ToUpper() == "F.") sCliPros = sCliPros.Substring(2, sCliPros.Length - 2);
                                break;
                        }
                    }
                    objActv.set_EntidadePrincipal(sCliPros);
                }

                sCampo = "MTV";
                // The filter picks visit-type rows for terminal 0 or this terminal. For example,
                // type "V1" on terminal 3 becomes MTVCOD = 'V1' AND MTVTER IN(0,3).
                sCondicao = "{0}COD = '{1}' AND {0}TER IN(0,{2})";

                System.Data.DataRow[] DrMotivosVisita = null;
                if (dtMTV != null)
                    DrMotivosVisita = dtMTV.Select(string.Format(sCondicao, sCampo, dtRTV["RTVTPV"].ToString(), iTerminal));

                var sDataHoraAuxInic = "";
                var sDataHoraAuxFim = "";
                var iUsaHoraAuxDoERP = 0;

                // Times come from dtVIS only when the first matching type row has "P", "N" or "F"
                // in column 4. They also require the first dtVIS row for the same customer to hold
                // a start date and time in columns 0 and 1 and an end date and time in columns 2
                // and 3.
                if ((DrMotivosVisita != null) && (DrMotivosVisita.Length > 0))
                {
                    if (DrMotivosVisita[0][4].ToString() == "P" || DrMotivosVisita[0][4].ToString() == "N" || DrMotivosVisita[0][4].ToString() == "F")
                    {
                        sCampo = "VIS";
                        sCondicao = "{0}CLI = '{1}'";

                        System.Data.DataRow[] DrMotivosVisitasHoraInic = null;
                        if (dtVIS != null)
                            DrMotivosVisitasHoraInic = dtVIS.Select(string.Format(sCondicao, sCampo, dtRTV["RTVCLI"].ToString()));

                        if (DrMotivosVisitasHoraInic != null && DrMotivosVisitasHoraInic.Length > 0)
                        {
                            // Each missing half sets iUsaHoraAuxDoERP. Either gap sends both start
                            // and end to the fallback below, discarding a start that was already
                            // found.
                            if (DrMotivosVisitasHoraInic[0][0].ToString() != "" && DrMotivosVisitasHoraInic[0][1].ToString() != "")
                                sDataHoraAuxInic = DrMotivosVisitasHoraInic[0][0].ToString() + DrMotivosVisitasHoraInic[0][1].ToString();
                            else
                                iUsaHoraAuxDoERP = 1;

                            if (DrMotivosVisitasHoraInic[0][2].ToString() != "" && DrMotivosVisitasHoraInic[0][3].ToString() != "")
                                sDataHoraAuxFim = DrMotivosVisitasHoraInic[0][2].ToString() + DrMotivosVisitasHoraInic[0][3].ToString();
                            else
                                iUsaHoraAuxDoERP = 1;
                        }
                        else
                            iUsaHoraAuxDoERP = 1;
                    }
                    else
                        iUsaHoraAuxDoERP = 1;
                }
                else
                    iUsaHoraAuxDoERP = 1;

                // Fallback: RTVDTV plus RTVHRV, or plus "000000" when the time is empty. The same
                // value is used as start and end, so the activity has zero length.
                if (iUsaHoraAuxDoERP == 1)
                {
                    sDataHoraAuxInic = dtRTV["RTVDTV"].ToString();
                    if (dtRTV["RTVHRV"].ToString() == "")
                        sDataHoraAuxInic = sDataHoraAuxInic + "000000";
                    else
                        sDataHoraAuxInic = sDataHoraAuxInic + dtRTV["RTVHRV"].ToString();

                    sDataHoraAuxFim = sDataHoraAuxInic;
                }

                // Both strings go through sysMSSDateTimeToDateTime, so they must be date followed
                // by time.
                objActv.set_DataInicio(cConversions.sysMSSDateTimeToDateTime(sDataHoraAuxInic));
                objActv.set_DataFim(cConversions.sysMSSDateTimeToDateTime(sDataHoraAuxFim));

                // Description layout: RTVDSC and a blank line, then each answered question's
                // label, its answer and a blank line, then the GPS lines.
                string sDescAuxLines = "";
                if (dtRTV["RTVDSC"].ToString() != "")
                    sDescAuxLines = dtRTV["RTVDSC"].ToString() + Environment.NewLine + Environment.NewLine;

                string sDesc = "";
                if (sDescAuxLines != "")
                    sDesc = sDesc + sDescAuxLines;


                string sV = "";
                int iCi = 1;
                while (iCi <= 50)
                {
                    sV = "RTVV";
                    if (iCi < 10)
                        sV = sV + "0" + iCi.ToString();
                    else
                        sV = sV + iCi.ToString();

                    if (dtRTV[sV].ToString() != "")
                    {
                        sDesc = sDesc + pGetPerguntaValue(dtRTV["RTVTPV"].ToString(), iCi, dtMVD, iTerminal) + Environment.NewLine;
                        sDesc = sDesc + dtRTV[sV].ToString() + Environment.NewLine + Environment.NewLine;
                    }
                    iCi++;
                }

                string sGeoAuxLines = "";

                // RTVGP1 is labelled Longitude and RTVGP2 Latitude, each written only when
                // non-empty.
                if (dtRTV["RTVGP1"].ToString() != "")
                    sGeoAuxLines = sGeoAuxLines + "Longitude: " + dtRTV["RTVGP1"].ToString() + Environment.NewLine;
                if (dtRTV["RTVGP2"].ToString() != "")
                    sGeoAuxLines = sGeoAuxLines + "Latitude: " + dtRTV["RTVGP2"].ToString() + Environment.NewLine;

                // GPS lines are appended only when some description text already exists. A visit
                // without description or answers therefore gets an empty description even when it
                // has coordinates.
                if (sDesc != "" && sGeoAuxLines != "")
                    sDesc = sDesc + Environment.NewLine + sGeoAuxLines;

                objActv.set_Descricao(ref sDesc);

                Interop.StdBE900.StdBECampos objCpUser = (Interop.StdBE900.StdBECampos)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("85053DDA-5A04-42DD-A8E9-6A5A68C8D593")));
                Interop.StdBE900.StdBECampos objCpUserDef = objActv.get_CamposUtil();
                // The "RTV" table name selects the field mappings for visit rows.
                if (PreencheCamposUtilizador(dtRTV, ref objCpUser, objCpUserDef, "RTV", srv_database, sMSSProductVersion, out sMsg))
                {
                    if (objCpUser.NumItens > 0)
                        objActv.set_CamposUtil(ref objCpUser);
                }
                if (sMsg != "")
                    throw new Exception(sMsg);

                // The activity is saved with an empty second argument; the commit follows only if
                // the save succeeds.
                PrimaveraApp.CRM.Actividades.Actualiza(objActv, "");
                PrimaveraApp.TerminaTransaccao();
                sMsg = "";
            }
            catch (Exception ex)
            {
                sMsg = ex.Message;
                // The flag is reset after the rollback, so the local state matches the closed
                // transaction.
                if (btransaccao) PrimaveraApp.DesfazTransaccao();
                btransaccao = false;
            }

            return sMsg == "";
        }

        public static string pGetPerguntaValue(string sCod, int iNrPergunta, System.Data.DataTable dtMVD, int iTerminal)
        {
            // Returns the MVDLBP label of the first dtMVD row for visit type sCod and question
            // line iNrPergunta, sorted by MVDLIN, or "" when no row matches. pVisitas then writes
            // an empty label line for an unmapped question.
            System.Data.DataRow[] dr = dtMVD.Select("MVDCOD = '" + sCod + "' AND MVDLIN = " + iNrPergunta.ToString(), "MVDLIN");
            if (dr.Length > 0)
                return dr[0]["MVDLBP"].ToString();
            else
                return "";
        }

        public static string pGetVisitaValue(string sCod, System.Data.DataTable dtMTV, int iTerminal)
        {
            // Returns MTVDSC from the first dtMTV row whose MTVCOD equals sCod, or "" when none
            // matches. pVisitas uses it as the description of a newly created activity type.
            System.Data.DataRow[] dr = dtMTV.Select("MTVCOD = '" + sCod + "'");
            if (dr.Length > 0)
                return dr[0]["MTVDSC"].ToString();
            else
                return "";
        }

        public static bool pDocDespesa(DataRow dtDespesa, DataRow drCurrentSalesman, cSQLiteDatabase srv_database, string sMSSProductVersion, out string sMsg)
        {
            sMsg = "";
            try
            {
                // Both document-type codes come from parameters. CFGFieldCodDocPendente is the
                // pending-document type and CFGFieldCodDocLiquidacao the settlement type.
                string sField = cDatabase.pGetParValue("CFGFieldCodDocPendente");
                string sLIQField = cDatabase.pGetParValue("CFGFieldCodDocLiquidacao");

                PrimaveraApp.IniciaTransaccao();
                // DPSrcv "S" creates a settlement document. It adds a line against the pending
                // document of type CFGFieldCodDocPendente, series DPSSER and number DPSNUM for the
                // full DPSVLT. Any other value creates that pending document itself.
                if (dtDespesa["DPSrcv"].ToString() == "S")
                {
                    Interop.GcpBE900.GcpBEDocumentoLiq objDoc = (Interop.GcpBE900.GcpBEDocumentoLiq)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("E5445EB1-04AA-46B1-9E65-70A9A9A40F4A")));
                    Interop.GcpBE900.GcpBELinhaLiq objLin = (Interop.GcpBE900.GcpBELinhaLiq)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("D59B3E50-3EE3-49BD-8BA3-8F55870E7B0B")));

                    string sFilial = PrimaveraApp.Comercial.Filiais.CodigoFilial;
                    string sDocType = sLIQField;
                    // The series is the default for module "M" and the settlement type at the
                    // current date.
                    string sSerie = PrimaveraApp.Comercial.Series.DaSerieDefeito("M", sDocType, DateTime.Now);
                    int nNumero = PrimaveraApp.Comercial.Series.ProximoNumero("M", sDocType, sSerie, false);
                    // NumDoc is the series' next number minus one. For example, when ProximoNumero
                    // returns 42 the document is given 41.
                    nNumero = nNumero - 1;
                    objDoc.set_Filial(ref sFilial);
                    objDoc.set_Tipodoc(ref sDocType);
                    objDoc.set_Serie(ref sSerie);
                    objDoc.set_NumDoc(nNumero.ToString());
                    // Entity type "U" with piece 2 of DPSACL as the entity, and account type
                    // "CFU". The document is dated now, not on DPSDTA.
                    objDoc.set_TipoEntidade("U");
                    objDoc.set_Entidade(cStrings.sysExtractString(dtDespesa["DPSACL"].ToString(), 2, cStrings.sMSSSEPACL).Replace(cStrings.sMSSETX.ToString(), ""));
                    objDoc.set_TipoConta("CFU");
                    objDoc.set_DataDoc(System.DateTime.Now);
                    objDoc.set_Moeda(PrimaveraApp.Contexto.MoedaBase);
                    objDoc.set_ModoPag("NUM");

                    // PreencheDadosRelacionados fills related data before the line is added and
                    // saved. Unlike the pending branch, no user fields are mapped for settlements.
                    PrimaveraApp.Comercial.Liquidacoes.PreencheDadosRelacionados(objDoc, -1);
                    PrimaveraApp.Comercial.Liquidacoes.AdicionaLinha(ref objDoc, sFilial, "M", sField, dtDespesa["DPSSER"].ToString(),
                                       cConversions.sysStringToInt(dtDespesa["DPSNUM"].ToString()), 1, "PEN", 0, cConversions.sysStringToDouble(dtDespesa["DPSVLT"].ToString()), 0, 0);
                    PrimaveraApp.Comercial.Liquidacoes.Actualiza(objDoc, "", false, false, false);
                }
                else
                {
                    // Pending branch: piece 2 of DPSACL is both the entity and the salesman, and
                    // DPSDTA is both the document date and the entry date. DPSVLT is both the
                    // pending and the total value, so the document starts fully open.
                    Interop.GcpBE900.GcpBEPendente objPend = (Interop.GcpBE900.GcpBEPendente)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("6658B558-8B18-41FB-86B4-44CC1716142F")));
                    objPend.set_DataDoc(cConversions.sysMSSDateToDateTime(dtDespesa["DPSDTA"].ToString()));
                    objPend.set_DataIntroducao(cConversions.sysMSSDateToDateTime(dtDespesa["DPSDTA"].ToString()));
                    objPend.set_Entidade(cStrings.sysExtractString(dtDespesa["DPSACL"].ToString(), 2, cStrings.sMSSSEPACL).Replace(cStrings.sMSSETX.ToString(), ""));
                    objPend.set_Vendedor(cStrings.sysExtractString(dtDespesa["DPSACL"].ToString(), 2, cStrings.sMSSSEPACL).Replace(cStrings.sMSSETX.ToString(), ""));
                    objPend.set_Estado("PEN");
                    objPend.set_Filial(PrimaveraApp.Comercial.Filiais.CodigoFilial);
                    objPend.set_Modulo("M");
                    objPend.set_Moeda(PrimaveraApp.Contexto.MoedaBase);
                    objPend.set_TipoConta("CFU");
                    objPend.set_TipoEntidade("U");
                    objPend.set_ValorPendente(cConversions.sysStringToDouble(dtDespesa["DPSVLT"].ToString()));
                    objPend.set_ValorTotal(cConversions.sysStringToDouble(dtDespesa["DPSVLT"].ToString()));
                    // DPSTDP sets the settlement document type, the parameter value sets the
                    // pending document's own type, and DPSNUM becomes its internal number.
                    objPend.set_TipoDocLiq(dtDespesa["DPSTDP"].ToString());
                    objPend.set_Tipodoc(sField);
                    objPend.set_Serie(dtDespesa["DPSSER"].ToString());
                    objPend.set_PercentagemRetencao(0);
                    objPend.set_Observacoes(dtDespesa["DPSDSC"].ToString());
                    objPend.set_NumDocInt(cConversions.sysStringToInt(dtDespesa["DPSNUM"].ToString()));

                    Interop.StdBE900.StdBECampos objCpUser = (Interop.StdBE900.StdBECampos)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("85053DDA-5A04-42DD-A8E9-6A5A68C8D593")));
                    Interop.StdBE900.StdBECampos objCpUserDef = objPend.get_CamposUtil();
                    // The "DPS" table name selects the field mappings for expense rows.
                    if (PreencheCamposUtilizador(dtDespesa, ref objCpUser, objCpUserDef, "DPS", srv_database, sMSSProductVersion, out sMsg))
                    {
                        if (objCpUser.NumItens > 0)
                            objPend.set_CamposUtil(ref objCpUser);
                    }
                    if (sMsg != "")
                        throw new Exception(sMsg);

                    PrimaveraApp.Comercial.Pendentes.Actualiza(objPend, "", "", "", true);
                }
                PrimaveraApp.TerminaTransaccao();
                sMsg = "";
            }
            catch (Exception ex)
            {
                sMsg = ex.Message;
                PrimaveraApp.DesfazTransaccao();
            }

            return sMsg == "";
        }

        /* ------ Rotina para integrar os campos de utilizadores determinados em modulos de MS{tabela} para o ERP ---- */
        public static bool PreencheCamposUtilizador(System.Data.DataRow linhadados, ref Interop.StdBE900.StdBECampos CamposUtili, Interop.StdBE900.StdBECampos CamposUtiliDef,string sTable, cSQLiteDatabase database, string sMSSProductVersion, out string sMsg)
        {
            // Passes an empty module, which the switch treats as no filter, so every mapped field
            // of sTable is considered.
            return PreencheCamposUtilizador(linhadados, ref CamposUtili, CamposUtiliDef, sTable, database, sMSSProductVersion, "", out sMsg);
        }

        /// <summary>
        /// Copies mapped user fields from a row into CamposUtili. Each mapping row for sTable gives
        /// a source column and an FMDefValue target written as Table.Field, or several such targets
        /// joined by sMSSSEPACL. Returns true only when at least one field was inserted. With no
        /// mapping rows it sets CamposUtili to null and returns false, which is why callers test
        /// the result before reading NumItens. Errors are caught and returned in sMsg, never
        /// thrown.
        /// </summary>
        public static bool PreencheCamposUtilizador(System.Data.DataRow linhadados, ref Interop.StdBE900.StdBECampos CamposUtili,Interop.StdBE900.StdBECampos CamposUtiliDef, string sTable, cSQLiteDatabase database, string sMSSProductVersion, string sModulo, out string sMsg)
        {
            sMsg = "";
            bool bRetorno = false;
            try
            {
                // Salesman sync data and the field maps for this product version are reloaded on
                // every call, which means once per integrated record.
                MSSDriver.cDriver.pLoadSalesmanSync(out sMsg);
                MSSDriver.cDriver.pLoadFieldMaps(sMSSProductVersion, cDatabase.ERPs.PRI900, true);

                // The mapping rows for this table come back from cDriver. This call's sMsg is the
                // one that reaches the caller unless an exception follows.
                System.Data.DataRow[] CMPUser = MSSDriver.cDriver.pGetCamposUtilizadorTable(sTable, out sMsg);
                if (CMPUser != null && CMPUser.Length > 0)
                {
                    Interop.StdBE900.StdBECampo objCpUserAux = null;
                    string sIntegrateField = "";
                    string sCampoRetorno = "";
                    foreach (System.Data.DataRow cpItem in CMPUser)
                    {
                        // The source column name in linhadados is resolved from the mapping row
                        // and table, while FMDefValue holds the ERP target.
                        sIntegrateField = MSSDriver.cDriver.pGetMSSField(cpItem, sTable);
                        sCampoRetorno = cpItem["FMDefValue"].ToString();

                        // sModulo limits fields by the text before the first ".", compared
                        // case-insensitively. "S" keeps CabecSTK and LinhasSTK, "V" keeps CabecDoc
                        // and LinhasDoc, and "C" keeps CabecCompras and LinhasCompras. For
                        // example, with "V" the target "LinhasDoc.CDU_Lote" passes and
                        // "CabecSTK.CDU_Lote" is skipped. Any other module value keeps all
                        // targets.
                        switch (sModulo)
                        {
                            case "S":
                                if ((cStrings.sysExtractString(sCampoRetorno, 1, ".").ToUpper() != "CabecSTK".ToUpper() &&
                                    cStrings.sysExtractString(sCampoRetorno, 1, ".").ToUpper() != "LinhasSTK".ToUpper()))
                                    continue;
                                break;
                            case "V":
                                if ((cStrings.sysExtractString(sCampoRetorno, 1, ".").ToUpper() != "CabecDoc".ToUpper() &&
                                cStrings.sysExtractString(sCampoRetorno, 1, ".").ToUpper() != "LinhasDoc".ToUpper()))
                                    continue;
                                break;
                            case "C":
                                if ((cStrings.sysExtractString(sCampoRetorno, 1, ".").ToUpper() != "CabecCompras".ToUpper() &&
                                cStrings.sysExtractString(sCampoRetorno, 1, ".").ToUpper() != "LinhasCompras".ToUpper()))
                                    continue;
                                break;
                            default:
                                break;
                        }

                        // A field is written only when the target is non-empty, has a "." after
                        // its first character, and the source value is non-empty. Blank source
                        // values never clear an ERP field, and a mapped column missing from the
                        // row makes the indexer throw.
                        if (sCampoRetorno != "" && sCampoRetorno.IndexOf(".") > 0 && linhadados[sIntegrateField].ToString() != "")
                        {
                            // Array Values
                            int iNrArrayValues = sCampoRetorno.Count(o => o == cStrings.sMSSSEPACL);
                            // The loop runs from 1 to the number of separators in the target.
                            // Target piece i names the field, and source piece i, split by the
                            // same separator, gives its value, so the positions in both strings
                            // must line up.
                            if (iNrArrayValues > 0)
                            {
                                string sUserFieldName = "";
                                for (int i = 1; i <= iNrArrayValues; i++)
                                {
                                    sUserFieldName = cStrings.sysExtractString(sCampoRetorno, i, cStrings.sMSSSEPACL);
                                    if (sUserFieldName != "" && sUserFieldName.IndexOf(".") > 0)
                                    {
                                        // Only the text after the first "." becomes the ERP field
                                        // name; the table prefix is dropped.
                                        sUserFieldName = sUserFieldName.Substring(sUserFieldName.IndexOf(".") + 1, sUserFieldName.Length - (sUserFieldName.IndexOf(".") + 1));

                                        objCpUserAux = (Interop.StdBE900.StdBECampo)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("2AD406AA-DFD1-446F-8580-D529DF14683E")));
                                        objCpUserAux.Nome = sUserFieldName;
                                        // Values are sent as NVarchar unless the entity's current
                                        // collection has a field of the same name typed
                                        // tcDateTime. In that case the value is converted with
                                        // sysMSSDateToDateTime. The name comparison is
                                        // case-sensitive.
                                        objCpUserAux.Tipo = Interop.StdBE900.EnumTipoCampo.tcNVarchar;
                                        objCpUserAux.Valor = cStrings.sysExtractString(linhadados[sIntegrateField].ToString(), i, cStrings.sMSSSEPACL);
                                        // Convert to datetime when is the case....
                                        foreach (Interop.StdBE900.StdBECampo campo in CamposUtiliDef)
                                        {
                                            if (campo.Nome == objCpUserAux.Nome && campo.Tipo == Interop.StdBE900.EnumTipoCampo.tcDateTime)
                                            {
                                                objCpUserAux.Tipo = Interop.StdBE900.EnumTipoCampo.tcDateTime;
                                                objCpUserAux.Valor = cConversions.sysMSSDateToDateTime(cStrings.sysExtractString(linhadados[sIntegrateField].ToString(), i, cStrings.sMSSSEPACL));
                                                break;
                                            }
                                        }
                                        // Each field is a new COM object added to the collection,
                                        // and the local reference is then dropped.
                                        CamposUtili.Insere(ref objCpUserAux);
                                        objCpUserAux = null;
                                    }
                                }
                            }
                            else
                            {
                                // Single-target case: the same NVarchar or DateTime rule is
                                // applied to the whole source value.
                                sCampoRetorno = sCampoRetorno.Substring(sCampoRetorno.IndexOf(".") + 1, sCampoRetorno.Length - (sCampoRetorno.IndexOf(".") + 1));
                                objCpUserAux = (Interop.StdBE900.StdBECampo)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("2AD406AA-DFD1-446F-8580-D529DF14683E")));
                                objCpUserAux.Nome = sCampoRetorno;
                                objCpUserAux.Tipo = Interop.StdBE900.EnumTipoCampo.tcNVarchar;
                                objCpUserAux.Valor = linhadados[sIntegrateField].ToString();

                                foreach (Interop.StdBE900.StdBECampo campo in CamposUtiliDef)
                                {
                                    if (campo.Nome == objCpUserAux.Nome && campo.Tipo == Interop.StdBE900.EnumTipoCampo.tcDateTime)
                                    {
                                        objCpUserAux.Tipo = Interop.StdBE900.EnumTipoCampo.tcDateTime;
                                        objCpUserAux.Valor = cConversions.sysMSSDateToDateTime(linhadados[sIntegrateField].ToString());
                                        break;
                                    }
                                }
                                CamposUtili.Insere(ref objCpUserAux);
                                objCpUserAux = null;
                            }
                        }
                    }
                    // When every mapping was filtered out or blank, the collection stays empty and
                    // the result is false, so callers leave the entity's fields alone.
                    if (CamposUtili.NumItens > 0) bRetorno = true;
                }
                else
                    CamposUtili = null;
            }
            catch (Exception ex)
            {
                // The table name is shown with "MS" in front; for example, table "CLI" appears as
                // MSCLI.
                sMsg = "Ocorreu um erro ao integrar os campos de utilizador na tabela (MS" + sTable + "): " + ex.Message;
            }
            return bRetorno;
        }

        /// <summary>
        /// Creates or updates a CRM activity from an agenda row. Rows with AGDPRS "A" use the
        /// configured automatic activity type, while other rows use AGDTIP as the type code.
        /// </summary>
        public static bool pAgenda(DataRow dtAGD, DataRow drCurrentSalesman, cSQLiteDatabase srv_database, string sMSSProductVersion, out string sMsg)
        {
            sMsg = "";
            // bTransaccao keeps the catch from calling DesfazTransaccao when the failure happens
            // before IniciaTransaccao, for example while creating the COM objects or reading
            // parameters.
            bool bTransaccao = false;

            Interop.CrmBE900.CrmBEActividade objActv = null;
            Interop.CrmBE900.CrmBETipoActividade objTpActv = null;

            try
            {
                objActv = (Interop.CrmBE900.CrmBEActividade)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("97B9AD4C-399C-4FDE-916C-1F0718DFDCFA")));
                objTpActv = (Interop.CrmBE900.CrmBETipoActividade)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("5BD91982-5FA8-4EE6-BBC8-1473D2879A34")));

                string sNTActERP = "";
                bool bIntegraAgenda = true;

                // "A" rows integrate only when CFGIntegraAGDAuto is "1" and CFGAGDAutoERPCode is
                // non-empty. Otherwise bIntegraAgenda stays false, no transaction is opened and
                // the method still returns true.
                if (dtAGD["AGDPRS"].ToString() == "A")
                {
                    if (cDatabase.pGetParValue("CFGIntegraAGDAuto") == "1" && cDatabase.pGetParValue("CFGAGDAutoERPCode") != "")
                    {
                        sNTActERP = cDatabase.pGetParValue("CFGAGDAutoERPCode");
                    }
                    else
                        bIntegraAgenda = false;
                }
                else
                    sNTActERP = dtAGD["AGDTIP"].ToString();

                if (bIntegraAgenda)
                {
                    PrimaveraApp.IniciaTransaccao();
                    bTransaccao = true;
                    // Flag "A" in AGDACL position 2 creates a new activity. Any other value edits
                    // the activity whose ID is AGDSTP, and a null result skips the update.
                    if (cStrings.sysExtractString(dtAGD["AGDACL"].ToString(), 2, cStrings.sMSSSEPACL) == "A")
                    {
                        // A new activity starts outside edit mode with priority "1" and state "0";
                        // the state is reconsidered further down.
                        objActv.set_EmModoEdicao(false);
                        objActv.set_Prioridade("1");
                        objActv.set_Estado("0");

                        /* Determinar o tipo de atividade com base na integração*/
                        objTpActv = PrimaveraApp.CRM.TiposActividade.Edita(sNTActERP);
                        // When Edita yields no type for sNTActERP, no type ID is set and the save
                        // still goes ahead.
                        if (objTpActv != null)
                        {
                            string sIDTipoActividade = objTpActv.get_ID();
                            objActv.set_IDTipoActividade(ref sIDTipoActividade);
                        }
                        objActv.set_Resumo(dtAGD["AGDDSC"].ToString());

                        // The creation date is parsed as a date-time from AGDSTP, taking 14
                        // characters from offset 4. The same AGDSTP is used whole as the activity
                        // ID in the edit branch.
                        objActv.set_DataCriacao(cConversions.sysMSSDateTimeToDateTime(cStrings.sysMiddle(dtAGD["AGDSTP"].ToString(), 4, 14)));
                        // The entity type is "C" unless piece 5 of AGDACL is "P", which gives "X"
                        // with a "P." prefix stripped. That Substring needs AGDCLI to have at
                        // least two characters.
                        if (dtAGD["AGDCLI"].ToString() != "")
                        {
                            objActv.set_TipoEntidadePrincipal("C");
                            string sFrom = cStrings.sysExtractString(dtAGD["AGDACL"].ToString(), 5, cStrings.sMSSSEPACL);
                            string sEntidade = dtAGD["AGDCLI"].ToString();
                            if (sFrom != "P")
                            {
                                objActv.set_TipoEntidadePrincipal("C");
                            }
                            else
                            {
                                objActv.set_TipoEntidadePrincipal("X");
                                if (sEntidade.Substring(0, 2).ToUpper() == "P.") sEntidade = sEntidade.Substring(2, sEntidade.Length - 2);
                            }
                            objActv.set_EntidadePrincipal(sEntidade);
                        }
                        // The start is AGDDTI plus AGDHRI when a time exists, else the date alone.
                        // An empty AGDDTI leaves the start unset.
                        if (dtAGD["AGDDTI"].ToString() != "")
                        {
                            System.DateTime dDataHoraInicio;
                            if (dtAGD["AGDHRI"].ToString() != "")
                                dDataHoraInicio = cConversions.sysMSSDateTimeToDateTime(dtAGD["AGDDTI"].ToString() + dtAGD["AGDHRI"].ToString());
                            else
                                dDataHoraInicio = cConversions.sysMSSDateToDateTime(dtAGD["AGDDTI"].ToString());
                            objActv.set_DataInicio(dDataHoraInicio);
                        }
                        if (dtAGD["AGDDTF"].ToString() != "")
                        {
                            System.DateTime dDataHoraFim = System.DateTime.Now;
                            if (dtAGD["AGDHRF"].ToString() != "")
                                dDataHoraFim = cConversions.sysMSSDateTimeToDateTime(dtAGD["AGDDTF"].ToString() + dtAGD["AGDHRF"].ToString());
                            else
                            {
                                /* 05/12/2016 - Devido a um mal entendido na versão incial da integração criou-se um desencontro de regras para criar os eventos na agenda, este else é um teste
                                 * para resolver pendentes de versões mal integradas chegando onde a data de termino não existe (passar de horas a datas) nomeadamente nos eventos de apenas
                                 * a partir de um dia determinado (5 de dezembro de 2016 dia) */

                                if (string.Compare(dtAGD["AGDHRI"].ToString(), dtAGD["AGDHRF"].ToString()) > 0)
                                {
                                    // AGDHRF is empty in this branch, so the comparison above is
                                    // true whenever AGDHRI is non-empty. The end then becomes
                                    // AGDDTF at the start time plus 30 minutes. With AGDHRI also
                                    // empty, the end is AGDDTF read as a date alone.
                                    dDataHoraFim = cConversions.sysMSSDateTimeToDateTime(dtAGD["AGDDTF"].ToString() + dtAGD["AGDHRI"].ToString());
                                    dDataHoraFim = dDataHoraFim.AddMinutes(30);
                                }
                                else
                                    dDataHoraFim = cConversions.sysMSSDateToDateTime(dtAGD["AGDDTF"].ToString());
                            }
                            objActv.set_DataFim(dDataHoraFim);
                        }
                        else
                            objActv.set_DataFim(objActv.get_DataInicio().AddMinutes(30));


                        // AGDOBS is preferred as the description, falling back to AGDDSC, which is
                        // always the summary.
                        if (dtAGD["AGDOBS"].ToString() != "")
                            objActv.set_Descricao(dtAGD["AGDOBS"].ToString());
                        else
                            objActv.set_Descricao(dtAGD["AGDDSC"].ToString());
                        // The state is "1" when AGDSTS is "S" or AGDTIP is "I" or "T", else "0".
                        // In the edit branch only the "1" case is applied, so an edited activity
                        // is never set back to "0" here.
                        if (dtAGD["AGDSTS"].ToString() == "S" || dtAGD["AGDTIP"].ToString() == "I" || dtAGD["AGDTIP"].ToString() == "T")
                            objActv.set_Estado("1");
                        else
                            objActv.set_Estado("0");
                        // The responsible user and the creator both come from the USRUtilizador
                        // column of the salesman row.
                        objActv.set_Utilizador(drCurrentSalesman["USRUtilizador"].ToString()); // Responsável do sistema ERP
                        objActv.set_CriadoPor(drCurrentSalesman["USRUtilizador"].ToString());

                        Interop.StdBE900.StdBECampos objCpUser = (Interop.StdBE900.StdBECampos)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("85053DDA-5A04-42DD-A8E9-6A5A68C8D593")));
                        Interop.StdBE900.StdBECampos objCpUserDef = objActv.get_CamposUtil();
                        // The "AGD" table name selects the field mappings for agenda rows.
                        if (PreencheCamposUtilizador(dtAGD, ref objCpUser, objCpUserDef, "AGD", srv_database, sMSSProductVersion, out sMsg))
                        {
                            if (objCpUser.NumItens > 0)
                                objActv.set_CamposUtil(ref objCpUser);
                        }
                        if (sMsg != "")
                            throw new Exception(sMsg);

                        PrimaveraApp.CRM.Actividades.Actualiza(objActv, "");
                    }
                    else
                    {
                        // Edit branch: AGDSTP is the activity ID. When Edita yields null, the row
                        // is skipped and the commit below still runs, so the method reports
                        // success.
                        objActv = PrimaveraApp.CRM.Actividades.Edita(dtAGD["AGDSTP"].ToString());    
                        if (objActv != null)
                        {
                            /* Determinar o tipo de atividade com base na integração*/
                            objTpActv = PrimaveraApp.CRM.TiposActividade.Edita(sNTActERP);
                            if (objTpActv != null)
                            {
                                string sIDTipoActividade = objTpActv.get_ID();
                                objActv.set_IDTipoActividade(ref sIDTipoActividade);
                            }
                            objActv.set_Resumo(dtAGD["AGDDSC"].ToString());

                            // The entity rules match the creation branch, including the "P."
                            // stripping for type "X".
                            if (dtAGD["AGDCLI"].ToString() != "")
                            {
                                objActv.set_TipoEntidadePrincipal("C");
                                string sFrom = cStrings.sysExtractString(dtAGD["AGDACL"].ToString(), 5, cStrings.sMSSSEPACL);
                                string sEntidade = dtAGD["AGDCLI"].ToString();
                                if (sFrom != "P")
                                {
                                    objActv.set_TipoEntidadePrincipal("C");
                                }
                                else
                                {
                                    objActv.set_TipoEntidadePrincipal("X");
                                    if (sEntidade.Substring(0, 2).ToUpper() == "P.") sEntidade = sEntidade.Substring(2, sEntidade.Length - 2);
                                }
                                objActv.set_EntidadePrincipal(sEntidade);
                            }
                            if (dtAGD["AGDDTI"].ToString() != "")
                            {
                                System.DateTime dDataHoraInicio;
                                if (dtAGD["AGDHRI"].ToString() != "")
                                    dDataHoraInicio = cConversions.sysMSSDateTimeToDateTime(dtAGD["AGDDTI"].ToString() + dtAGD["AGDHRI"].ToString());
                                else
                                    dDataHoraInicio = cConversions.sysMSSDateToDateTime(dtAGD["AGDDTI"].ToString());
                                objActv.set_DataInicio(dDataHoraInicio);
                            }
                            // Unlike the creation branch, an empty AGDHRF simply uses AGDDTF as a
                            // date, with no 30-minute adjustment from AGDHRI.
                            if (dtAGD["AGDDTF"].ToString() != "")
                            {
                                System.DateTime dDataHoraFim = System.DateTime.Now;
                                if (dtAGD["AGDHRF"].ToString() != "")
                                    dDataHoraFim = cConversions.sysMSSDateTimeToDateTime(dtAGD["AGDDTF"].ToString() + dtAGD["AGDHRF"].ToString());
                                else
                                    dDataHoraFim = cConversions.sysMSSDateToDateTime(dtAGD["AGDDTF"].ToString());
                                objActv.set_DataFim(dDataHoraFim);
                            }
                            else
                                objActv.set_DataFim(objActv.get_DataInicio().AddMinutes(30));


                            if (dtAGD["AGDOBS"].ToString() != "")
                                objActv.set_Descricao(dtAGD["AGDOBS"].ToString());
                            else
                                objActv.set_Descricao(dtAGD["AGDDSC"].ToString());
                            // Only the responsible user is updated on edit; the creator set when
                            // the activity was made stays.
                            objActv.set_Utilizador(drCurrentSalesman["USRUtilizador"].ToString()); // Responsável do sistema ERP

                            Interop.StdBE900.StdBECampos objCpUser = (Interop.StdBE900.StdBECampos)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("85053DDA-5A04-42DD-A8E9-6A5A68C8D593")));
                            Interop.StdBE900.StdBECampos objCpUserDef = objActv.get_CamposUtil();
                            if (PreencheCamposUtilizador(dtAGD, ref objCpUser, objCpUserDef, "AGD", srv_database, sMSSProductVersion, out sMsg))
                            {
                                if (objCpUser.NumItens > 0)
                                    objActv.set_CamposUtil(ref objCpUser);
                            }
                            if (sMsg != "")
                                throw new Exception(sMsg);

                            if (dtAGD["AGDSTS"].ToString() == "S" || dtAGD["AGDTIP"].ToString() == "I" || dtAGD["AGDTIP"].ToString() == "T")
                                objActv.set_Estado("1");

                            PrimaveraApp.CRM.Actividades.Actualiza(objActv, "");
                        }
                    }

                    // Commits whether the activity was created, updated, or left untouched after a
                    // null Edita.
                    PrimaveraApp.TerminaTransaccao();
                }
                sMsg = "";
            }
            catch (Exception ex)
            {
                sMsg = ex.Message;
                // Rollback only when IniciaTransaccao had run, since skipped rows and early
                // failures never opened one.
                if (bTransaccao) PrimaveraApp.DesfazTransaccao();
                bTransaccao = false;
            }

            return sMsg == "";
        }

        public class valoresLinhasVendas
        {
            public double dDescontoComercial { get; set; }
            public double dPrecoLiquido { get; set; }
            public double dPrecUnit { get; set; }
            public double dTotalDA { get; set; }
            public double dTotalDC { get; set; }
            public double dTotalIliquido { get; set; }
            public double dTotalIva { get; set; }
            public double dTotalDF { get; set; }
            public double dTotalECOTaxa { get; set; }
            public double dTotalIEC { get; set; }
            public double dValorIEC { get; set; }
            public double dBaseIncidencia { get; set; }
            public double dBaseCalculoIncidencia { get; set; }
            public double dECOTAXA { get; set; }
            public int iIndice { get; set; }
        }

        // Calcula o desconto acumulado a partir de um texto de descontos acumulados. Ex: "10+5+5"
        private static decimal pCalDesc(string sStrDesc)
        {
            // Each term applies to what remains after the previous ones rather than being added.
            // The factors multiply, and the result is 100 minus their product times 100. Trace for
            // "10+5+5": 0.90 × 0.95 × 0.95 = 0.81225, giving 100 - 81.225 = 18.775 after rounding
            // to 4 places.
            int iNrTotalDescAcm = sStrDesc.Split('+').Length;
            // Commas become dots before each term is extracted, so decimal commas reach
            // sysStringToDecimal as dots. The term count comes from the original string, which has
            // the same number of "+" signs.
            string sValid = sStrDesc.Replace(",", ".");
            decimal dTotalDescPerc = 1;

            for (int i = 1; i <= iNrTotalDescAcm; i++)
                dTotalDescPerc = dTotalDescPerc * (100 - cConversions.sysStringToDecimal(cStrings.sysExtractString(sValid, i, "+"))) / 100;
            dTotalDescPerc = 100 - (dTotalDescPerc) * 100;
            return Math.Round(dTotalDescPerc, 4);
        }
        public class linhareferencia
        {
            public int iidx { get; set; }
            public string idLinhaOrigem { get; set; }
            public double dVDesconto { get; set; }
            public double dVDescontoIVA { get; set; }
            public double dVTotalIVA { get; set; }
            public double dTaxaIva { get; set; }
            public string sCodIva { get; set; }
            public bool bIvaInc { get; set; }
        }
    }
}
