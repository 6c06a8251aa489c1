/*
 * Checks TDocumento's XML tree, its concepts, taxes and Adicionales without a database, along with
 * the attribute-merging helpers and the text of TipoJoin. Expected XML is compared after
 * SinEspacios, so only the order and content of tags and attributes matter.
 */
using System;
using Utilidades.Documento;
using Xunit;

namespace Utilidades.Tests
{
    public class DocumentoTests
    {
        /// <summary>
        /// Collapses runs of spaces and newlines into one space: "&lt;A &gt;\n    &lt;B /&gt;"
        /// becomes "&lt;A &gt; &lt;B /&gt;".
        /// </summary>
        private static string SinEspacios(string texto)
        {
            return string.Join(" ", texto.Split(new[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void ConstruyeElDocumentoComercial()
        {
            // A null Sql is enough, since nothing here reads a row.
            var app = new AplicativoPrueba(null);
            TDocumento doc = app.Documento;
            doc.SetAtributos("version=\"1.0\"");
            Assert.True(app.Atributos("DocumentoComercial/IdentificacionComercial", "folio=\"15\""));
            Assert.True(app.Valor("DocumentoComercial/Emisor", "AAA010101AAA", "rfc"));
            // The third argument lands inside the concept's Series node, as a later Contains
            // shows.
            var c1 = new Concepto("cantidad=\"2\"", "neto=\"100\"", "<Serie numero=\"S1\"/>", "", "", "");
            c1.impuesto.SetAtributoTraslado("Importe=\"16.00\"", 1);
            var c2 = new Concepto("cantidad=\"1\"", "neto=\"50\"", "", "", "", "");
            c2.impuesto.SetAtributosRetencion("Importe=\"5.00\"", 2);
            doc.AgregarConcepto(c1);
            doc.AgregarConcepto(c2);
            doc.Impuesto.setAtributos("TotalTraslados=\"24.00\"");
            doc.Impuesto.SetAtributoTraslado("Importe=\"24.00\"", 1);
            // Adds a fourth slot after the three built-in traslados.
            doc.Impuesto.AgregarTraslado("Traslado4", "Importe=\"1.00\"");
            // Concept indexes start at zero, so [1] names c2, which gains clave="X1" after its
            // cantidad.
            Assert.True(doc.SetValorAtrubuto("DocumentoComercial/Conceptos/Concepto[1]", "X1", "clave"));

            string texto = SinEspacios(doc.ToString());
            Assert.StartsWith("<Documento version=\"1.0\"> <DocumentoComercial > <IdentificacionComercial folio=\"15\">"
                + " <Llave /> </IdentificacionComercial> <Emisor rfc=\"AAA010101AAA\" > <DomicilioFiscal /> <ExpedidoEn />"
                + " </Emisor> <Receptor > <Domicilio /> </Receptor> <Totales > <Impuestos TotalTraslados=\"24.00\">"
                + " <Retenciones > <Retencion1 /> <Retencion2 /> </Retenciones> <Traslados > <Traslado1 Importe=\"24.00\"/>"
                + " <Traslado2 /> <Traslado3 /> <Traslado4 Importe=\"1.00\"/> </Traslados> </Impuestos> </Totales> <Conceptos >"
                + " <Concepto cantidad=\"2\"> <TotalesMovimiento neto=\"100\"> <Impuestos > <Retenciones > <Retencion1 /> <Retencion2 />"
                + " </Retenciones> <Traslados > <Traslado1 Importe=\"16.00\"/>", texto);
            Assert.Contains("<Series ><Serie numero=\"S1\"/> </Series> <Lotes /> <Pedimentos /> <DetPaquete />", texto);
            Assert.Contains("<Concepto cantidad=\"1\" clave=\"X1\" > <TotalesMovimiento neto=\"50\">", texto);
            Assert.Contains("<Retencion2 Importe=\"5.00\"/>", texto);
            Assert.EndsWith("</Concepto> </Conceptos> </DocumentoComercial> </Documento>", texto);
        }

        [Fact]
        public void LasRutasReemplazanValoresYFallanSinNodo()
        {
            var doc = new TDocumento();
            Assert.True(doc.SetValorAtrubuto("DocumentoComercial/Emisor", "AAA", "rfc"));
            Assert.True(doc.SetValorAtrubuto("DocumentoComercial/Emisor", "Empresa", "nombre"));
            Assert.True(doc.SetValorAtrubuto("DocumentoComercial/Emisor", "BBB", "rfc"));
            // rfc, set first and then replaced, is written after nombre.
            Assert.Contains("<Emisor nombre=\"Empresa\" rfc=\"BBB\" >", SinEspacios(doc.ToString()));
            Assert.True(doc.SetAtributos("DocumentoComercial/Receptor", "nombrecorto=\"NC\" nombre=\"A\""));
            Assert.True(doc.SetValorAtrubuto("DocumentoComercial/Receptor", "B", "nombre"));
            // Only the attribute with that exact name changes, so nombrecorto keeps NC.
            Assert.Contains("<Receptor nombrecorto=\"NC\" nombre=\"B\" >", SinEspacios(doc.ToString()));
            // No concept has been added, so the path has no node and the call gives false.
            Assert.False(doc.SetValorAtrubuto("DocumentoComercial/Conceptos/Concepto", "1", "clave"));
            Assert.False(doc.SetAtributos("DocumentoComercial/Emisor[1]", "rfc=\"C\""));
            // Traslado slots run from 1 to 3 and Retencion slots from 1 to 2 unless more are
            // added.
            Assert.False(doc.Impuesto.SetAtributoTraslado("Importe=\"1\"", 4));
            Assert.False(doc.Impuesto.SetAtributosRetencion("Importe=\"1\"", 3));
        }

        [Fact]
        public void UnNodoSinNombreOElMismoNodoNoSeAgregan()
        {
            var nodo = new Nodo("A", "", "");
            // Assert.Throws needs exactly Exception, not a subclass, both for a nameless node and
            // for a node added to itself.
            Assert.Throws<Exception>(() => nodo.AgregarNodo(new Nodo("", "", "")));
            Assert.Throws<Exception>(() => nodo.AgregarNodo(nodo));
        }

        [Fact]
        public void LosAdicionalesCuelganDeAdicionalPorLlave()
        {
            var nom = new AdicionalesNOM();
            // NOM10001 addresses the NOMEMPLEADOS node, and addAtributos appends to what
            // setAtributos wrote.
            nom.setAtributos("NOM10001", "codigo=\"E1\" ");
            nom.addAtributos("NOM10001", "nombre=\"Ana\" ");
            // setAtributos ignores an unknown key, while getNodo throws for it below.
            nom.setAtributos("NOHAY", "x=\"1\"");
            Assert.StartsWith("<Adicionales > <Adicional > <NOMEMPLEADOS codigo=\"E1\" nombre=\"Ana\" />", SinEspacios(nom.getNodo("Adicionales").ToString()));
            Assert.StartsWith("<Adicional > <NOMMOVIMIENTOS />", SinEspacios(new AdicionalesNOMDET().getNodo("Adicional").ToString()));
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => nom.getNodo("NOHAY"));
        }

        [Fact]
        public void UneLosAtributosDeFragmentosXml()
        {
            var app = new AplicativoPrueba(null);
            // Values of the same attribute are joined with ", " in the order found. The second
            // Traslado has no Impuesto, so Impuesto stays "002". Entities are copied as they are.
            Assert.Equal("Impuesto=\"002\" Tasa=\"0.160000, 0.080000\" ",
                app.Xml("<Traslado Impuesto=\"002\" Tasa=\"0.160000\"/><Traslado Tasa=\"0.080000\"/>"));
            Assert.Equal("Nombre=\"A &amp; B\" ", app.Xml("<Emisor Nombre=\"A &amp; B\"/>"));
            // Given a name, each value becomes a numbered attribute with no trailing space, and
            // empty input gives "".
            Assert.Equal("Importe1=\"16.00\" Importe2=\"8.00\"",
                app.Xml("<Traslado Importe=\"16.00\"/><Traslado Importe=\"8.00\"/>", "Importe"));
            Assert.Equal("", app.Xml("", "Importe"));
        }

        [Fact]
        public void QuitaCerosSalvoElPorcentajeDeLaVersion33()
        {
            var app = new AplicativoPrueba(null);
            string xml = "<T Importe=\"16.000000\" Porcentaje=\"0.160000\" Base=\"100\"/><T Importe=\"12.50\" Porcentaje=\"0.080000\"/>";
            // 16.000000 becomes 16 and 12.50 becomes 12.5. Version 3.3 keeps Porcentaje as
            // written, while 4.0 trims it to 0.16.
            Assert.Equal("Importe=\"16, 12.5\" Porcentaje=\"0.160000, 0.080000\" Base=\"100\" ", app.XmlSinCeros(xml, "3.3"));
            Assert.Equal("Importe=\"16, 12.5\" Porcentaje=\"0.16, 0.08\" Base=\"100\" ", app.XmlSinCeros(xml, "4.0"));
        }

        [Fact]
        public void TipoJoinDaLaPalabraDeSql()
        {
            Assert.Equal("INNER JOIN", TipoJoin.INNER + " JOIN");
            Assert.Equal("LEFT", TipoJoin.LEFT.ToString());
            Assert.Equal("RIGHT", TipoJoin.RIGHT.ToString());
            Assert.Equal("", TipoJoin.NONE.ToString());
        }
    }
}
