// Stand-in for the ERP's engine (ErpBS900) and its installation: a plain in-memory company. Each list keeps
// what Actualiza writes in memory of its ErpBS and prints it; cInstalacao puts the stand-in's classes into
// Mono's CLSID table, as the ERP's installation registers its own on a real machine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Interop.StdBE900;
using Interop.GcpBE900;
using Interop.CrmBE900;

namespace Interop.ErpBS900
{
    public static class cInstalacao
    {
        public static void pRegistaCLSIDs()
        {
            FieldInfo fiTabela = typeof(Type).Assembly.GetType("System.RuntimeType").GetField("clsid_types", BindingFlags.NonPublic | BindingFlags.Static);
            Dictionary<Guid, Type> dicTipos = (Dictionary<Guid, Type>)fiTabela.GetValue(null) ?? new Dictionary<Guid, Type>();
            foreach (Type t in typeof(cInstalacao).Assembly.GetTypes())
            {
                GuidAttribute objGuid = t.GetCustomAttribute<GuidAttribute>();
                if (objGuid != null)
                    dicTipos[new Guid(objGuid.Value)] = t;
            }
            fiTabela.SetValue(null, dicTipos);
        }
    }

    [Guid("B72BDFE5-26F5-4952-BE6A-556F6BBFCA7D")]
    public class ErpBS
    {
        // The user fields that the company defines, by name, with their type.
        public static readonly Dictionary<string, EnumTipoCampo> CamposUtilizador = new Dictionary<string, EnumTipoCampo> { { "CDU_DataAbertura", EnumTipoCampo.tcDateTime } };

        public EnumTipoPlataforma Plataforma;
        public string Empresa, Utilizador, Password, Instancia;
        public bool EmpresaAberta;
        public string UltimaTransaccao = "";
        public readonly cContexto Contexto = new cContexto();
        public readonly cDSO DSO = new cDSO();
        public readonly cComercial Comercial;
        public readonly cCRM CRM;

        public ErpBS()
        {
            Comercial = new cComercial(this);
            CRM = new cCRM(this);
        }

        public static StdBECampos pCamposEmpresa()
        {
            StdBECampos objCampos = new StdBECampos();
            objCampos.AddRange(CamposUtilizador.Select(kv => new StdBECampo { Nome = kv.Key, Tipo = kv.Value }));
            return objCampos;
        }

        public void AbreEmpresaTrabalho(EnumTipoPlataforma tpPlataforma, string sEmpresa, string sUtilizador, string sPassword, ref StdBETransaccao objTransaccao, string sInstancia, bool bIntegraContab)
        {
            if (string.IsNullOrEmpty(sEmpresa))
                throw new Exception("A empresa '" + sEmpresa + "' não existe na instância " + sInstancia + ".");
            Plataforma = tpPlataforma;
            Empresa = sEmpresa;
            Utilizador = sUtilizador;
            Password = sPassword;
            Instancia = sInstancia;
            EmpresaAberta = true;
        }

        public void FechaEmpresaTrabalho() { EmpresaAberta = false; }
        /// <summary>
        /// The three transaction calls only record a word in UltimaTransaccao. In this stub,
        /// records stored by Actualiza after IniciaTransaccao stay in the lists after
        /// DesfazTransaccao, whereas the ERP's rollback discards them.
        /// </summary>
        public void IniciaTransaccao() { UltimaTransaccao = "Iniciada"; }
        public void TerminaTransaccao() { UltimaTransaccao = "Terminada"; }
        public void DesfazTransaccao() { UltimaTransaccao = "Desfeita"; }
    }

    public class cContexto
    {
        /// <summary>
        /// In this stub the base currency is always EUR, whereas the ERP's context gives the open
        /// company's own base currency.
        /// </summary>
        public string MoedaBase { get { return "EUR"; } }
    }

    public class cDSO
    {
        public readonly cPlat Plat = new cPlat();
    }

    public class cPlat
    {
        public readonly cFuncoesGlobais FuncoesGlobais = new cFuncoesGlobais();
    }

    public class cFuncoesGlobais
    {
        public string CriaGuid(bool bSemChavetas) { return Guid.NewGuid().ToString(); }
    }

    public class cComercial
    {
        public readonly cLista<GcpBECliente> Clientes;
        public readonly cLista<GcpBEFornecedor> Fornecedores;
        public readonly cLista<GcpBEMoradaAlternativa> MoradasAlternativas;
        public readonly cLista<GcpBEPendente> Pendentes;
        public readonly cListaDocumentos<GcpBEDocumentoLiq> Liquidacoes;
        public readonly cListaDocumentos<GcpBEDocumentoTransf> Transferencias;
        public readonly cPaises Paises = new cPaises();
        public readonly cFiliais Filiais = new cFiliais();
        public readonly cSeries Series;

        internal cComercial(ErpBS objErp)
        {
            Clientes = new cLista<GcpBECliente>(objErp, "Clientes", false, "Cliente");
            Fornecedores = new cLista<GcpBEFornecedor>(objErp, "Fornecedores", false, "Fornecedor");
            MoradasAlternativas = new cLista<GcpBEMoradaAlternativa>(objErp, "MoradasAlternativas", false, "TipoEntidade", "Entidade", "MoradaAlternativa");
            Pendentes = new cLista<GcpBEPendente>(objErp, "Pendentes", false, "Tipodoc", "Serie", "NumDocInt");
            Liquidacoes = new cListaDocumentos<GcpBEDocumentoLiq>(objErp, "Liquidacoes");
            Transferencias = new cListaDocumentos<GcpBEDocumentoTransf>(objErp, "Transferencias");
            Series = new cSeries(this);
        }
    }

    public class cCRM
    {
        public readonly cLista<CrmBEEntidadeExterna> EntidadesExternas;
        public readonly cLista<CrmBEContacto> Contactos;
        public readonly cLista<CrmBETipoContacto> TiposContacto;
        public readonly cLista<CrmBETipoActividade> TiposActividade;
        public readonly cLista<CrmBEActividade> Actividades;

        internal cCRM(ErpBS objErp)
        {
            EntidadesExternas = new cLista<CrmBEEntidadeExterna>(objErp, "EntidadesExternas", false, "Entidade");
            Contactos = new cLista<CrmBEContacto>(objErp, "Contactos", true, "ID");
            TiposContacto = new cLista<CrmBETipoContacto>(objErp, "TiposContacto", false, "TipoContacto");
            TiposActividade = new cLista<CrmBETipoActividade>(objErp, "TiposActividade", true, "TipoActividade");
            Actividades = new cLista<CrmBEActividade>(objErp, "Actividades", true, "ID");
        }
    }

    public class cPaises
    {
        private static readonly Dictionary<string, string> dicIntrastat = new Dictionary<string, string> { { "PT", "PT" }, { "ES", "ES" }, { "FR", "FR" }, { "GB", "GB" }, { "DE", "DE" } };

        public string DaValorAtributo(string sPais, string sAtributo)
        {
            if (sAtributo != "IntrastatPais")
                throw new NotSupportedException(sAtributo);
            string sValor;
            return dicIntrastat.TryGetValue(sPais, out sValor) ? sValor : "";
        }
    }

    public class cFiliais
    {
        public string CodigoFilial { get { return "000"; } }
    }

    public class cSeries
    {
        private readonly cComercial objComercial;

        internal cSeries(cComercial objComercial) { this.objComercial = objComercial; }

        public string DaSerieDefeito(string sModulo, string sTipoDoc, DateTime dData) { return dData.Year.ToString(); }

        public int ProximoNumero(string sModulo, string sTipoDoc, string sSerie, bool bReserva)
        {
            IEnumerable<cEntidade> lstDocs = objComercial.Pendentes.Registos.Values.Concat<cEntidade>(objComercial.Liquidacoes.Registos.Values).Concat(objComercial.Transferencias.Registos.Values);
            return lstDocs.Count(d => (string)d["Tipodoc"] == sTipoDoc && (string)d["Serie"] == sSerie) + 1;
        }
    }

    // One list of the ERP, keyed by the fields that its Existe/Edita look it up with, joined by "/".
    public class cLista<T> where T : cEntidade, new()
    {
        protected readonly ErpBS objErp;
        private readonly string sNome;
        private readonly bool bAtribuiID;
        private readonly string[] aChave;
        public readonly Dictionary<string, T> Registos = new Dictionary<string, T>();

        internal cLista(ErpBS objErp, string sNome, bool bAtribuiID, params string[] aChave)
        {
            this.objErp = objErp;
            this.sNome = sNome;
            this.bAtribuiID = bAtribuiID;
            this.aChave = aChave;
        }

        public bool Existe(params string[] aValores) { return Registos.ContainsKey(string.Join("/", aValores)); }
        public bool ExisteID(ref string sID) { return Existe(sID); }

        // Edita gives a copy, so what is set on it reaches the list only through Actualiza.
        public T Edita(params string[] aValores)
        {
            T objGravado;
            if (!Registos.TryGetValue(string.Join("/", aValores), out objGravado))
                return null;
            T objCopia = new T();
            foreach (KeyValuePair<string, object> kv in objGravado.Valores)
                objCopia.Set(kv.Key, kv.Value);
            return objCopia;
        }

        public T EditaID(string sID) { return Edita(sID); }

        public void Actualiza(T obj) { pGrava(obj); }
        public void Actualiza(ref T obj) { pGrava(obj); }
        public void Actualiza(T obj, string sAvisos) { pGrava(obj); }
        public void Actualiza(T obj, string sAvisos, bool b1, bool b2, bool b3) { pGrava(obj); }
        public void Actualiza(T obj, string sAvisos, string s2, string s3, bool b1) { pGrava(obj); }

        // The ERP gives an ID to a new record of a list that has them and a number to a new document;
        // it refuses a record whose key is incomplete.
        private void pGrava(T obj)
        {
            if (bAtribuiID && obj["ID"] == null)
                obj.Set("ID", Guid.NewGuid().ToString());
            if (aChave.Contains("NumDoc") && obj["NumDoc"] == null)
                obj.Set("NumDoc", objErp.Comercial.Series.ProximoNumero("", (string)obj["Tipodoc"], (string)obj["Serie"], true).ToString());
            string[] aValores = aChave.Select(c => cEntidade.Formata(obj[c])).ToArray();
            int i = Array.IndexOf(aValores, "");
            if (i >= 0)
                throw new Exception(sNome + ": o registo não tem " + aChave[i] + ".");
            Registos[string.Join("/", aValores)] = obj;
            Console.WriteLine(sNome + " " + string.Join("/", aValores) + ": " + obj);
        }
    }

    public class cListaDocumentos<T> : cLista<T> where T : cDocumentoTesouraria, new()
    {
        internal cListaDocumentos(ErpBS objErp, string sNome) : base(objErp, sNome, false, "Tipodoc", "Serie", "NumDoc") { }

        public void PreencheDadosRelacionados(T objDoc, int iModo) { }

        public void AdicionaLinha(ref T objDoc, string sFilial, string sModulo, string sTipoDoc, string sSerie, int iNumDoc, int iPrestacao, string sEstado, int iTransferencia, double dValor, double dDesconto, double dRetencao)
        {
            GcpBELinhaLiq objLinha = new GcpBELinhaLiq();
            objLinha.Set("Filial", sFilial);
            objLinha.Set("Modulo", sModulo);
            objLinha.Set("TipoDoc", sTipoDoc);
            objLinha.Set("Serie", sSerie);
            objLinha.Set("NumDoc", iNumDoc);
            objLinha.Set("Estado", sEstado);
            objLinha.Set("Valor", dValor);
            if (objDoc.get_Linhas() == null)
                objDoc.Set("Linhas", new List<GcpBELinhaLiq>());
            objDoc.get_Linhas().Add(objLinha);
        }
    }
}
