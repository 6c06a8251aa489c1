// The library's example: a caller's Aplicativo that reads one document of a company database and
// prints it as the electronic commercial document.
using System;
using Utilidades;
using Utilidades.Documento;

namespace Ejemplo
{
    /// <summary>
    /// Reads one document through the inherited Sql connection in two queries, header then
    /// movements, and builds the XML in the inherited documento. The constructor must group the
    /// fields first, since getCamposTabla lists only grouped fields.
    /// </summary>
    public class Comercial : Aplicativo
    {
        /// <summary>
        /// Written as the Emisor's empresa attribute. Main sets it to the catalog name before
        /// calling Leer.
        /// </summary>
        private string empresa;

        public Comercial(Sql conexion) : base(conexion)
        {
            // Table and field pairs. Each pair becomes an aliased column of getCamposTabla:
            // MGW10008 and CFOLIO give MGW10008.CFOLIO as T_08CFOLIO, the name that Leer reads
            // back.
            agruparCampos(new[] {
                "MGW10008", "CSERIEDOCUMENTO", "MGW10008", "CFOLIO", "MGW10008", "CFECHA", "MGW10008", "CNETO", "MGW10008", "CTOTAL",
                "MGW10002", "CRFC", "MGW10002", "CRAZONSOCIAL",
                "MGW10010", "CNUMEROMOVIMIENTO", "MGW10010", "CUNIDADES", "MGW10010", "CPRECIO", "MGW10010", "CNETO",
                "MGW10010", "CPORCENTAJEIMPUESTO1", "MGW10010", "CIMPUESTO1", "MGW10010", "CTOTAL",
                "MGW10005", "CCODIGOPRODUCTO", "MGW10005", "CNOMBREPRODUCTO" });
        }

        public override void SetEmpresa(string aEmpresa)
        {
            empresa = aEmpresa;
        }

        /// <summary>
        /// PRIMERO: the document's header with its client; SEGUNDO: its movements with their products.
        /// </summary>
        public override string QueryGenerico(string llave, string campos, int modo, string printvaluecero, string camposRDL = "")
        {
            if (modo == (int)Modo.PRIMERO)
                return "SELECT " + campos + "," + getCamposTabla("MGW10002") + " FROM MGW10008 " + TipoJoin.INNER
                    + " JOIN MGW10002 ON MGW10002.CIDCLIENTEPROVEEDOR = MGW10008.CIDCLIENTEPROVEEDOR WHERE MGW10008.CIDDOCUMENTO = " + llave;
            // LEFT JOIN keeps movements that have no matching product. ORDER BY makes the concepts
            // follow the movement number.
            return "SELECT " + campos + "," + getCamposTabla("MGW10005") + " FROM MGW10010 " + TipoJoin.LEFT
                + " JOIN MGW10005 ON MGW10005.CIDPRODUCTO = MGW10010.CIDPRODUCTO WHERE MGW10010.CIDDOCUMENTO = " + llave
                + " ORDER BY MGW10010.CNUMEROMOVIMIENTO";
        }

        /// <summary>
        /// Gives the document, or the text that Sql gives back when a query fails.
        /// </summary>
        public string Leer(int llave)
        {
            string error = conexion.EjecutaQuery(QueryGenerico(llave.ToString(), getCamposTabla("MGW10008"), (int)Modo.PRIMERO, "0"));
            // EjecutaQuery gives an empty string on success and the error text otherwise.
            if (error != "") return error;
            if (!conexion.hayRegistros()) return "No existe el documento " + llave;
            // Each aliased field of the current row becomes a lowercase attribute without its
            // prefix, so T_08CFOLIO with folio 15 gives cfolio="15".
            SetAtributos("DocumentoComercial/IdentificacionComercial", getAtributosTabla("T_08CSERIEDOCUMENTO", "T_08CFOLIO", "T_08CFECHA"));
            SetValorAtrubuto("DocumentoComercial/Emisor", empresa, "empresa");
            SetValorAtrubuto("DocumentoComercial/Receptor", getValorAtributo("T_02CRFC"), "rfc");
            SetValorAtrubuto("DocumentoComercial/Receptor", getValorAtributo("T_02CRAZONSOCIAL"), "nombre");
            SetAtributos("DocumentoComercial/Totales", getAtributosTabla("T_08CNETO", "T_08CTOTAL"));
            // setAdicionalesTDocumento fills this Adicional with the current row's grouped fields
            // of each table, so it is assigned first.
            documento.Adicional = new AdicionalesADM();
            setAdicionalesTDocumento(new[] { "MGW10008", "MGW10002" });

            error = conexion.EjecutaQuery(QueryGenerico(llave.ToString(), getCamposTabla("MGW10010"), (int)Modo.SEGUNDO, "0"));
            if (error != "") return error;
            string traslados = "";
            // siguienteFila moves to the next row and gives false after the last one. With no
            // movements the body never runs.
            for (bool hay = conexion.hayRegistros(); hay; hay = conexion.siguienteFila())
            {
                var concepto = new Concepto(getAtributosTabla("T_05CCODIGOPRODUCTO", "T_05CNOMBREPRODUCTO", "T_10CUNIDADES", "T_10CPRECIO"),
                    getAtributosTabla("T_10CNETO", "T_10CTOTAL"), "", "", "", "");
                concepto.Adicional = new AdicionalesADMDET();
                setAdicionalesConcepto(new[] { "MGW10010", "MGW10005" }, concepto);
                // getValorAtributoNumerico gives "0" for a missing field, so both values are
                // always present.
                string traslado = "Impuesto=\"002\" Porcentaje=\"" + getValorAtributoNumerico("T_10CPORCENTAJEIMPUESTO1")
                    + "\" Importe=\"" + getValorAtributoNumerico("T_10CIMPUESTO1") + "\"";
                concepto.impuesto.SetAtributoTraslado(traslado, 1);
                // The same text is also kept as a fragment here, to build the document's total
                // below.
                traslados += "<Traslado " + traslado + "/>";
                documento.AgregarConcepto(concepto);
            }
            // Each attribute's values from all movements are joined with ", " and trailing zeros
            // are dropped, except Porcentaje, which 3.3 keeps. Importe values 16.000000 and 12.50
            // give Importe="16, 12.5".
            documento.Impuesto.SetAtributoTraslado(getAtributosXMLDeleteZeros(traslados, "3.3"), 1);
            return documento.ToString();
        }

        /// <summary>
        /// Arguments: ip, instance, catalog, user, password and the document's key.
        /// </summary>
        public static int Main(string[] args)
        {
            int llave;
            if (args.Length != 6 || !int.TryParse(args[5], out llave))
            {
                Console.WriteLine("Uso: Ejemplo ip instancia catalogo usuario contrasena llave");
                // Exit code 2 means bad usage and 1 a failed connection. Otherwise the code is 0,
                // even when Leer gives an error text.
                return 2;
            }
            var sql = new Sql();
            string error = sql.AbrirConexion(args[0], args[1], args[2], args[3], args[4]);
            if (error != "")
            {
                Console.WriteLine(error);
                return 1;
            }
            var comercial = new Comercial(sql);
            comercial.SetEmpresa(args[2]);
            Console.WriteLine(comercial.Leer(llave));
            sql.CerrarConexion();
            return 0;
        }
    }
}
