/*
 * Runs Sql and Aplicativo's row-reading helpers against the server from BaseDePrueba, which xUnit
 * creates once and shares across this class. Each test opens its own Sql and closes it at the end.
 * An empty string means success, and failures come back as text, except from the constructor,
 * which throws.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SqlServer;
using Utilidades.Documento;
using Xunit;

namespace Utilidades.Tests
{
    public class SqlTests : IClassFixture<BaseDePrueba>
    {
        private readonly BaseDePrueba bd;

        public SqlTests(BaseDePrueba bd)
        {
            this.bd = bd;
        }

        /// <summary>
        /// Binds port 0 to get a free port, then releases it, so nothing listens there and
        /// connecting to it fails.
        /// </summary>
        private static int PuertoLibre()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int puerto = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return puerto;
        }

        [Fact]
        public void AbreYCierraLaConexion()
        {
            Sql sql = bd.Abrir();
            Assert.True(sql.ExisteConexion());
            Assert.Equal("", sql.CerrarConexion());
            Assert.False(sql.ExisteConexion());
            // Without arguments, AbrirConexion reopens with the data kept from the constructor.
            Assert.Equal("", sql.AbrirConexion());
            Assert.True(sql.ExisteConexion());
            Assert.Equal("", sql.CerrarConexion());

            var otra = new Sql();
            Assert.Equal("", otra.AbrirConexion(bd.Ip, "COMPAC", BaseDePrueba.Catalogo, "sa", "clave"));
            Assert.True(otra.ExisteConexion());
            Assert.Contains("Initial Catalog=adPRUEBA", otra.CadenaConexion);
            otra.CerrarConexion();
        }

        [Fact]
        public void LasFallasDeConexionVuelvenComoTexto()
        {
            var sql = new Sql();
            // With no data ever given, opening and closing give messages instead of throwing.
            Assert.Equal("No se han especificado los datos para la sesión", sql.AbrirConexion());
            Assert.Equal("No se ha establecido ninguna conexión", sql.CerrarConexion());
            string ip = "127.0.0.1," + PuertoLibre();
            Assert.Equal("Error al abrir la conexión, revisar parametros", sql.AbrirConexion(ip, "COMPAC", "adPRUEBA", "sa", "x"));
            // After a failed attempt, reopening without arguments gives a shorter message.
            Assert.Equal("Error al abrir la conexión", sql.AbrirConexion());
            var ex = Assert.Throws<Exception>(() => new Sql(ip, "COMPAC", "adPRUEBA", "sa", "x"));
            Assert.StartsWith("Error al intentar abrir la conexión", ex.Message);
        }

        [Fact]
        public void BuscaElPuertoDeLaInstanciaYUsaLaInstanciaPorOmision()
        {
            // Takes the fixed TCP port 1433 and UDP port 1434, so the test fails while anything
            // else holds them.
            using (new Servidor(1433, Path.GetTempPath(), true))
            {
                foreach (string instancia in new[] { "COMPAC", "MSSQLSERVER" })
                {
                    // The host carries no port, so reaching the server depends on how the instance
                    // name is resolved.
                    var sql = new Sql("127.0.0.1", instancia, "adVACIA", "sa", "clave");
                    Assert.True(sql.ExisteConexion());
                    Assert.Equal("", sql.CerrarConexion());
                }
            }
        }

        [Fact]
        public void RecorreLasFilasDeUnaConsulta()
        {
            Sql sql = bd.Abrir();
            // MGW10010 holds three seeded movements, 10 to 12.
            Assert.Equal("", sql.EjecutaQuery("SELECT CIDMOVIMIENTO FROM MGW10010 ORDER BY CIDMOVIMIENTO"));
            Assert.Equal(3, sql.TotalRegistros);
            var app = new AplicativoPrueba(sql);
            string leidos = "";
            for (bool hay = sql.hayRegistros(); hay; hay = sql.siguienteFila())
                leidos += app.Valor("CIDMOVIMIENTO") + ";";
            Assert.Equal("10;11;12;", leidos);
            // After the last row, hayRegistros stays false until a new query starts again at its
            // first row.
            Assert.False(sql.hayRegistros());

            Assert.Equal("", sql.EjecutaQuery("SELECT CIDMOVIMIENTO FROM MGW10010"));
            Assert.True(sql.hayRegistros());
            Assert.Equal("", sql.EjecutaQuery("SELECT CIDMOVIMIENTO FROM MGW10010 WHERE CIDDOCUMENTO = 99"));
            Assert.Equal(0, sql.TotalRegistros);
            Assert.False(sql.hayRegistros());
            // With no current row, Valor gives an empty string rather than throwing.
            Assert.Equal("", app.Valor("CIDMOVIMIENTO"));
            sql.CerrarConexion();
        }

        [Fact]
        public void UnErrorDeSqlVuelveComoTextoYSeRegistra()
        {
            Sql sql = bd.Abrir();
            var log = new StringWriter();
            TextWriter anterior = Console.Error;
            // The Logger writes to standard error, so it is redirected here to capture the entry.
            // finally restores it even if the query throws.
            Console.SetError(log);
            string error;
            try { error = sql.EjecutaQuery("SELECT CFOLIO FROM NOEXISTE"); }
            finally { Console.SetError(anterior); }
            Assert.StartsWith("LineNumber: 1\nMessage: ", error);
            Assert.Contains("no such table: NOEXISTE", error);
            // In the log line, newlines become spaces and the fields are severity, title, category
            // and message.
            Assert.Contains("Error | Utilidades SQL Ejecuta Query | Exception | ErrorSQL LineNumber: 1", log.ToString());
            Assert.Equal("No se pudo ejecutar el Query", new Sql().EjecutaQuery("SELECT 1"));
            sql.CerrarConexion();
        }

        private static AplicativoPrueba Documentos(Sql sql)
        {
            var app = new AplicativoPrueba(sql);
            // The blank entry and the repeated CFOLIO pair leave the grouping unchanged, as
            // LeeLaFilaComoAtributos checks.
            app.Agrupar("MGW10008", "CFOLIO", "MGW10008", "CFECHA", " ", "MGW10008", "CTOTAL", "MGW10010", "CIDMOVIMIENTO", "MGW10010", "CUNIDADES");
            app.Agrupar("MGW10008", "CFOLIO");
            // The join gives three rows ordered by movement: 10 and 11 of document 1, then 12 of
            // document 2.
            Assert.Equal("", sql.EjecutaQuery("SELECT " + app.Campos("MGW10008") + ", CREFERENCIA, CFECHAVENCIMIENTO, " + app.Campos("MGW10010")
                + " FROM MGW10008 " + TipoJoin.INNER + " JOIN MGW10010 ON MGW10008.CIDDOCUMENTO = MGW10010.CIDDOCUMENTO ORDER BY CIDMOVIMIENTO"));
            return app;
        }

        [Fact]
        public void LeeLaFilaComoAtributos()
        {
            Sql sql = bd.Abrir();
            AplicativoPrueba app = Documentos(sql);
            Assert.Equal("MGW10008.CFOLIO as T_08CFOLIO,MGW10008.CFECHA as T_08CFECHA,MGW10008.CTOTAL as T_08CTOTAL", app.Campos("MGW10008"));
            Assert.Equal("", app.Campos("MGW10005"));
            // Each attribute is the lowercase field name without its prefix, followed by a space.
            // An INT prints as is, a DATETIME as its date and a REAL with five decimals.
            Assert.Equal("cfolio=\"15\" cfecha=\"2026-01-31\" ctotal=\"116.00000\" ", app.AtributosTabla("T_08CFOLIO", "T_08CFECHA", "T_08CTOTAL"));
            // Valor escapes & as &amp;, while Compuesto below gives the raw text.
            Assert.Equal("A&amp;B", app.Valor("CREFERENCIA"));
            Assert.Equal("", app.Valor("CFECHAVENCIMIENTO"));
            Assert.Equal("", app.Valor("CNOHAY"));
            // A missing field gives "0" from Numerico but "" from Valor.
            Assert.Equal("0", app.Numerico("CNOHAY"));
            Assert.Equal("15", app.Numerico("T_08CFOLIO"));
            Assert.Equal("A&B", app.Compuesto("CREFERENCIA"));
            app.Mapear("CREFERENCIA", "Referencia");
            // The mapped name is lowercased too, and a missing field is still written, with an
            // empty value.
            Assert.Equal("referencia=\"A&amp;B\" cnohay=\"\" ", app.AtributosTabla("CREFERENCIA", "CNOHAY"));
            // Two moves reach the third row, movement 12 of document 2, whose NULL reference reads
            // as empty.
            Assert.True(sql.siguienteFila());
            Assert.True(sql.siguienteFila());
            Assert.Equal("cfolio=\"16\" cunidades=\"1.00000\" ", app.AtributosTabla("T_08CFOLIO", "T_10CUNIDADES"));
            Assert.Equal("", app.Valor("CREFERENCIA"));
            Assert.Equal("2026-03-01", app.Valor("CFECHAVENCIMIENTO"));
            sql.CerrarConexion();
        }

        [Fact]
        public void LlenaLosAdicionalesDelDocumentoYDelConcepto()
        {
            Sql sql = bd.Abrir();
            AplicativoPrueba app = Documentos(sql);
            app.Documento.Adicional = new AdicionalesADM();
            app.AdicionalesDocumento("MGW10008", "MGW10005");
            var concepto = new Concepto("", "", "", "", "", "");
            concepto.Adicional = new AdicionalesADMDET();
            app.AdicionalesConcepto(concepto, "MGW10010");
            concepto.agregarAtributosFunciones("total=\"2\" ");
            app.Documento.AgregarConcepto(concepto);
            string texto = app.Documento.ToString();
            // Indentation is four spaces per level with \n line ends. ADMPARAMETROS comes first,
            // and MGW10008 fills ADMDOCUMENTOS with its three grouped fields.
            Assert.Contains("<Adicionales >\n            <Adicional >\n                <ADMPARAMETROS />\n"
                + "                <ADMDOCUMENTOS cfolio=\"15\" cfecha=\"2026-01-31\" ctotal=\"116.00000\" />", texto);
            Assert.Contains("<Adicional >\n                    <ADMMOVIMIENTOS cidmovimiento=\"10\" cunidades=\"2.00000\" />", texto);
            // agregarAtributosFunciones writes into ADMFUNCIONESDETALLE.
            Assert.Contains("<ADMFUNCIONESDETALLE total=\"2\" />", texto);
            sql.CerrarConexion();
        }
    }
}
