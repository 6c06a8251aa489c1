/*
 * A subclass of Aplicativo whose public members each forward to one protected helper, so tests can
 * drive grouping, row reading, XML merging and document paths directly. QueryGenerico just returns
 * the field list and SetEmpresa does nothing, since the tests write their own SQL. The Sql may be
 * null when no row is read.
 */
using Utilidades;
using Utilidades.Documento;

namespace Utilidades.Tests
{
    /// <summary>
    /// A caller's subclass that opens the protected members to the tests.
    /// </summary>
    public class AplicativoPrueba : Aplicativo
    {
        public AplicativoPrueba(Sql conexion) : base(conexion) { }

        public override string QueryGenerico(string llave, string campos, int modo, string printvaluecero, string camposRDL = "") { return campos; }
        public override void SetEmpresa(string aEmpresa) { }

        /// <summary>
        /// The TDocumento that the helpers write into, so tests can inspect its XML.
        /// </summary>
        public TDocumento Documento { get { return documento; } }
        /// <summary>
        /// Takes table and field pairs, as the base helper does.
        /// </summary>
        public void Agrupar(params string[] campos) { agruparCampos(campos); }
        public void Mapear(string nombre, string nombreXML) { agregarCampoAtributo(nombre, nombreXML); }
        public string Campos(string tabla) { return getCamposTabla(tabla); }
        public string AtributosTabla(params string[] campos) { return getAtributosTabla(campos); }
        public string Valor(string campo) { return getValorAtributo(campo); }
        public string Numerico(string campo) { return getValorAtributoNumerico(campo); }
        public string Compuesto(string campo) { return getValorAtributoCompuesto(campo); }
        public void AdicionalesDocumento(params string[] tablas) { setAdicionalesTDocumento(tablas); }
        public void AdicionalesConcepto(Concepto concepto, params string[] tablas) { setAdicionalesConcepto(tablas, concepto); }
        public string Xml(string sXml) { return getAtributosXML(sXml); }
        public string XmlSinCeros(string sXml, string version) { return getAtributosXMLDeleteZeros(sXml, version); }
        public string Xml(string sXml, string sNombreAtributo) { return getAtributosXML(sXml, sNombreAtributo); }
        public bool Valor(string ruta, string valor, string atributo) { return SetValorAtrubuto(ruta, valor, atributo); }
        public bool Atributos(string ruta, string atributos) { return SetAtributos(ruta, atributos); }
    }
}
