// Stand-in for the ERP's business-entity interop libraries (StdBE900, GcpBE900, CrmBE900): each entity
// keeps what its setters get, in the order they were set, and gives it back from its getters. The 18
// classes with a Guid are the ones that cPrimavera creates through their CLSIDs (see cInstalacao).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace Interop.StdBE900
{
    public enum EnumTipoPlataforma { tpProfissional, tpEmpresarial }

    public enum EnumTipoCampo { tcNVarchar, tcDateTime, tcBit }

    public class StdBETransaccao { }

    public class cEntidade
    {
        public readonly Dictionary<string, object> Valores = new Dictionary<string, object>();

        public object this[string sCampo] { get { object v; return Valores.TryGetValue(sCampo, out v) ? v : null; } }

        internal void Set(string sCampo, object v) { Valores[sCampo] = v; }

        internal T Get<T>(string sCampo) { object v = this[sCampo]; return v == null ? default(T) : (T)v; }

        // A new entity holds the user fields that the company defines for it, with no values.
        public StdBECampos get_CamposUtil() { return Get<StdBECampos>("CamposUtil") ?? Interop.ErpBS900.ErpBS.pCamposEmpresa(); }

        public void set_CamposUtil(ref StdBECampos v) { Set("CamposUtil", v); }

        public static string Formata(object v)
        {
            if (v is DateTime)
                return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            if (v is IEnumerable && !(v is string))
                return "[" + string.Join("; ", ((IEnumerable)v).Cast<object>().Select(Formata)) + "]";
            return Convert.ToString(v, CultureInfo.InvariantCulture).Replace("\r", "").Replace("\n", "\\n");
        }

        public override string ToString() { return string.Join(", ", Valores.Select(kv => kv.Key + "=" + Formata(kv.Value))); }
    }

    // The ERP's collections: items inserted by reference, and all removed at once.
    public class cColeccao<T> : List<T>
    {
        public void Insere(ref T objItem) { Add(objItem); }
        public void RemoveTodos() { Clear(); }
    }

    [Guid("2AD406AA-DFD1-446F-8580-D529DF14683E")]
    public class StdBECampo
    {
        public string Nome { get; set; }
        public EnumTipoCampo Tipo { get; set; }
        public object Valor { get; set; }

        public override string ToString() { return Nome + "=" + cEntidade.Formata(Valor); }
    }

    [Guid("85053DDA-5A04-42DD-A8E9-6A5A68C8D593")]
    public class StdBECampos : cColeccao<StdBECampo>
    {
        public int NumItens { get { return Count; } }
    }
}

namespace Interop.GcpBE900
{
    using Interop.StdBE900;

    [Guid("61ADA11D-1C0E-4CA8-AAFB-31DC4BF4B478")]
    public class GcpBECliente : cEntidade
    {
        public bool ActividadeEmpresarial { get { return Get<bool>("ActividadeEmpresarial"); } set { Set("ActividadeEmpresarial", value); } }
        public void set_Cliente(ref string v) { Set("Cliente", v); }
        public void set_Vendedor(ref string v) { Set("Vendedor", v); }
        public void set_DataCriacao(DateTime v) { Set("DataCriacao", v); }
        public void set_CondPag(ref string v) { Set("CondPag", v); }
        public void set_Pais(ref string v) { Set("Pais", v); }
        public void set_Moeda(ref string v) { Set("Moeda", v); }
        public void set_NomeFiscal(ref string v) { Set("NomeFiscal", v); }
        public void set_Nome(ref string v) { Set("Nome", v); }
        public void set_Morada(ref string v) { Set("Morada", v); }
        public void set_Localidade(ref string v) { Set("Localidade", v); }
        public void set_LocalidadeCodigoPostal(ref string v) { Set("LocalidadeCodigoPostal", v); }
        public void set_CodigoPostal(ref string v) { Set("CodigoPostal", v); }
        public void set_Telefone(ref string v) { Set("Telefone", v); }
        public void set_Fax(ref string v) { Set("Fax", v); }
        public void set_Telefone2(ref string v) { Set("Telefone2", v); }
        public void set_NumContribuinte(ref string v) { Set("NumContribuinte", v); }
        public void set_EnderecoWeb(ref string v) { Set("EnderecoWeb", v); }
        public void set_LinhaPrecos(ref string v) { Set("LinhaPrecos", v); }
        public void set_Desconto(float v) { Set("Desconto", v); }
        public void set_Zona(ref string v) { Set("Zona", v); }
        public void set_Observacoes(ref string v) { Set("Observacoes", v); }
        public void set_SujeitoRecargo(bool v) { Set("SujeitoRecargo", v); }
        public void set_DataUltimaActualizacao(DateTime v) { Set("DataUltimaActualizacao", v); }
    }

    [Guid("6DB88A8B-33E8-4FF8-A4AD-F300C0591F39")]
    public class GcpBEFornecedor : cEntidade
    {
        public void set_Fornecedor(ref string v) { Set("Fornecedor", v); }
        public void set_CondPag(ref string v) { Set("CondPag", v); }
        public void set_Pais(ref string v) { Set("Pais", v); }
        public void set_Moeda(ref string v) { Set("Moeda", v); }
        public void set_Nome(ref string v) { Set("Nome", v); }
        public void set_Morada(ref string v) { Set("Morada", v); }
        public void set_Localidade(ref string v) { Set("Localidade", v); }
        public void set_LocalidadeCodigoPostal(ref string v) { Set("LocalidadeCodigoPostal", v); }
        public void set_CodigoPostal(ref string v) { Set("CodigoPostal", v); }
        public void set_Telefone(ref string v) { Set("Telefone", v); }
        public void set_Fax(ref string v) { Set("Fax", v); }
        public void set_NumContribuinte(ref string v) { Set("NumContribuinte", v); }
        public void set_Desconto(ref float v) { Set("Desconto", v); }
        public void set_EnderecoWeb(ref string v) { Set("EnderecoWeb", v); }
    }

    [Guid("8270ED31-5E9C-4DCE-965B-12A9682870D5")]
    public class GcpBEMoradaAlternativa : cEntidade
    {
        public string TipoEntidade { get { return Get<string>("TipoEntidade"); } set { Set("TipoEntidade", value); } }
        public void set_MoradaAlternativa(string v) { Set("MoradaAlternativa", v); }
        public void set_Entidade(string v) { Set("Entidade", v); }
        public void set_Morada(string v) { Set("Morada", v); }
        public void set_Localidade(string v) { Set("Localidade", v); }
        public void set_CodigoPostal(string v) { Set("CodigoPostal", v); }
        public void set_LocalidadeCodigoPostal(string v) { Set("LocalidadeCodigoPostal", v); }
        public void set_Telefone(string v) { Set("Telefone", v); }
        public void set_Pais(string v) { Set("Pais", v); }
    }

    [Guid("6658B558-8B18-41FB-86B4-44CC1716142F")]
    public class GcpBEPendente : cEntidade
    {
        public void set_DataDoc(DateTime v) { Set("DataDoc", v); }
        public void set_DataIntroducao(DateTime v) { Set("DataIntroducao", v); }
        public void set_Entidade(string v) { Set("Entidade", v); }
        public void set_Vendedor(string v) { Set("Vendedor", v); }
        public void set_Estado(string v) { Set("Estado", v); }
        public void set_Filial(string v) { Set("Filial", v); }
        public void set_Modulo(string v) { Set("Modulo", v); }
        public void set_Moeda(string v) { Set("Moeda", v); }
        public void set_TipoConta(string v) { Set("TipoConta", v); }
        public void set_TipoEntidade(string v) { Set("TipoEntidade", v); }
        public void set_ValorPendente(double v) { Set("ValorPendente", v); }
        public void set_ValorTotal(double v) { Set("ValorTotal", v); }
        public void set_TipoDocLiq(string v) { Set("TipoDocLiq", v); }
        public void set_Tipodoc(string v) { Set("Tipodoc", v); }
        public void set_Serie(string v) { Set("Serie", v); }
        public void set_PercentagemRetencao(double v) { Set("PercentagemRetencao", v); }
        public void set_Observacoes(string v) { Set("Observacoes", v); }
        public void set_NumDocInt(int v) { Set("NumDocInt", v); }
    }

    // The lines that Comercial.Liquidacoes.AdicionaLinha and Comercial.Transferencias.AdicionaLinha add.
    [Guid("D59B3E50-3EE3-49BD-8BA3-8F55870E7B0B")]
    public class GcpBELinhaLiq : cEntidade { }

    public class cDocumentoTesouraria : cEntidade
    {
        public List<GcpBELinhaLiq> get_Linhas() { return Get<List<GcpBELinhaLiq>>("Linhas"); }
        public void set_Filial(ref string v) { Set("Filial", v); }
        public void set_Tipodoc(ref string v) { Set("Tipodoc", v); }
        public void set_Serie(ref string v) { Set("Serie", v); }
        public void set_NumDoc(string v) { Set("NumDoc", v); }
        public void set_TipoEntidade(string v) { Set("TipoEntidade", v); }
        public void set_Entidade(string v) { Set("Entidade", v); }
        public void set_TipoConta(string v) { Set("TipoConta", v); }
        public void set_DataDoc(DateTime v) { Set("DataDoc", v); }
        public void set_Moeda(string v) { Set("Moeda", v); }
        public void set_ModoPag(string v) { Set("ModoPag", v); }
    }

    [Guid("E5445EB1-04AA-46B1-9E65-70A9A9A40F4A")]
    public class GcpBEDocumentoLiq : cDocumentoTesouraria { }

    public class GcpBEDocumentoTransf : cDocumentoTesouraria { }

    public class GcpBEDocumentoVenda : cEntidade { }
}

namespace Interop.CrmBE900
{
    using Interop.StdBE900;

    [Guid("305BD618-9629-4DFA-AA36-41074C58D285")]
    public class CrmBEEntidadeExterna : cEntidade
    {
        public void set_Entidade(ref string v) { Set("Entidade", v); }
        public void set_PotencialCliente(bool v) { Set("PotencialCliente", v); }
        public void set_Activo(bool v) { Set("Activo", v); }
        public void set_DataCriacao(DateTime v) { Set("DataCriacao", v); }
        public void set_Vendedor(ref string v) { Set("Vendedor", v); }
        public void set_Nome(ref string v) { Set("Nome", v); }
        public void set_Morada(ref string v) { Set("Morada", v); }
        public void set_Localidade(ref string v) { Set("Localidade", v); }
        public void set_CodPostalLocal(ref string v) { Set("CodPostalLocal", v); }
        public void set_CodPostal(ref string v) { Set("CodPostal", v); }
        public void set_Telefone(ref string v) { Set("Telefone", v); }
        public void set_Telemovel(ref string v) { Set("Telemovel", v); }
        public void set_Fax(ref string v) { Set("Fax", v); }
        public void set_Email(ref string v) { Set("Email", v); }
        public void set_Pais(ref string v) { Set("Pais", v); }
        public void set_NumContrib(ref string v) { Set("NumContrib", v); }
        public void set_EnderecoWeb(ref string v) { Set("EnderecoWeb", v); }
        public void set_Zona(ref string v) { Set("Zona", v); }
        public void set_TipoMercado(string v) { Set("TipoMercado", v); }
        public void set_DataUltAct(DateTime v) { Set("DataUltAct", v); }
    }

    [Guid("3F7AB66D-600A-4F36-994D-A3E1ECCB644C")]
    public class CrmBEContacto : cEntidade
    {
        public void set_Contacto(ref string v) { Set("Contacto", v); }
        public void set_ID(ref string v) { Set("ID", v); }
        public string get_ID() { return Get<string>("ID"); }
        public void set_PrimeiroNome(string v) { Set("PrimeiroNome", v); }
        public void set_Telefone(string v) { Set("Telefone", v); }
        public void set_Telemovel(string v) { Set("Telemovel", v); }
        public void set_Fax(string v) { Set("Fax", v); }
        public void set_Email(string v) { Set("Email", v); }
        public DateTime get_DataNascimento() { return Get<DateTime>("DataNascimento"); }
        public void set_DataNascimento(DateTime v) { Set("DataNascimento", v); }
        /// <summary>
        /// When none is set, each call gives a new collection that the contact does not hold, so
        /// items inserted into it are kept only after set_LinhasEntidade. The ERP's getter gives
        /// the contact's own collection.
        /// </summary>
        public CrmBELinhasContactoEntidade get_LinhasEntidade() { return Get<CrmBELinhasContactoEntidade>("LinhasEntidade") ?? new CrmBELinhasContactoEntidade(); }
        public void set_LinhasEntidade(CrmBELinhasContactoEntidade v) { Set("LinhasEntidade", v); }
        public CrmBELinhasContactoNota get_LinhasNota() { return Get<CrmBELinhasContactoNota>("LinhasNota") ?? new CrmBELinhasContactoNota(); }
        public void set_LinhasNota(CrmBELinhasContactoNota v) { Set("LinhasNota", v); }
    }

    [Guid("C4D033BC-B55A-4896-8AA3-266E7C32A519")]
    public class CrmBELinhasContactoEntidade : cColeccao<CrmBELinhaContactoEntidade> { }

    [Guid("FF31C77F-4748-4504-A141-0EB7C40DDBCD")]
    public class CrmBELinhaContactoEntidade : cEntidade
    {
        public void set_TipoEntidade(string v) { Set("TipoEntidade", v); }
        public void set_Entidade(string v) { Set("Entidade", v); }
        public void set_Cargo(string v) { Set("Cargo", v); }
        public void set_Email(string v) { Set("Email", v); }
        public void set_CriadoPor(string v) { Set("CriadoPor", v); }
        public void set_TipoContacto(string v) { Set("TipoContacto", v); }
        public void set_IDContacto(string v) { Set("IDContacto", v); }
    }

    [Guid("06D27C63-7BA9-495F-BD8D-FDD62B59452E")]
    public class CrmBELinhasContactoNota : cColeccao<CrmBELinhaContactoNota> { }

    [Guid("88BABB8E-6016-456C-8B89-D776EAB721F6")]
    public class CrmBELinhaContactoNota : cEntidade
    {
        public void set_Resumo(string v) { Set("Resumo", v); }
        public void set_Descricao(string v) { Set("Descricao", v); }
        public void set_IDContacto(string v) { Set("IDContacto", v); }
        public void set_ID(string v) { Set("ID", v); }
        public void set_DataCriacao(DateTime v) { Set("DataCriacao", v); }
    }

    [Guid("A933091E-F2E3-4D7B-B59B-98CF9575402B")]
    public class CrmBETipoContacto : cEntidade
    {
        public void set_Clientes(bool v) { Set("Clientes", v); }
        public void set_Descricao(string v) { Set("Descricao", v); }
        public void set_TipoContacto(string v) { Set("TipoContacto", v); }
    }

    [Guid("5BD91982-5FA8-4EE6-BBC8-1473D2879A34")]
    public class CrmBETipoActividade : cEntidade
    {
        public string get_ID() { return Get<string>("ID"); }
        public void set_TipoActividade(string v) { Set("TipoActividade", v); }
        public string get_Descricao() { return Get<string>("Descricao"); }
        public void set_Descricao(string v) { Set("Descricao", v); }
    }

    [Guid("97B9AD4C-399C-4FDE-916C-1F0718DFDCFA")]
    public class CrmBEActividade : cEntidade
    {
        public void set_EmModoEdicao(bool v) { Set("EmModoEdicao", v); }
        public void set_Prioridade(string v) { Set("Prioridade", v); }
        public void set_Estado(string v) { Set("Estado", v); }
        public void set_IDTipoActividade(ref string v) { Set("IDTipoActividade", v); }
        public void set_Resumo(string v) { Set("Resumo", v); }
        public void set_Utilizador(string v) { Set("Utilizador", v); }
        public void set_Utilizador(ref string v) { Set("Utilizador", v); }
        public void set_CriadoPor(string v) { Set("CriadoPor", v); }
        public void set_CriadoPor(ref string v) { Set("CriadoPor", v); }
        public void set_TipoEntidadePrincipal(string v) { Set("TipoEntidadePrincipal", v); }
        public void set_EntidadePrincipal(string v) { Set("EntidadePrincipal", v); }
        public DateTime get_DataInicio() { return Get<DateTime>("DataInicio"); }
        public void set_DataInicio(DateTime v) { Set("DataInicio", v); }
        public void set_DataFim(DateTime v) { Set("DataFim", v); }
        public void set_DataCriacao(DateTime v) { Set("DataCriacao", v); }
        public void set_Descricao(string v) { Set("Descricao", v); }
        public void set_Descricao(ref string v) { Set("Descricao", v); }
    }
}
