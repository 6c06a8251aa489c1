/*
 * A fixture that writes a seed file for the adPRUEBA catalog into a fresh temporary folder. It
 * then starts the server on a free loopback port without the browser, so Ip carries that port
 * after a comma.
 */
using System;
using System.IO;
using SqlServer;

namespace Utilidades.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in in-process on a free port, with the catalog adPRUEBA.
    /// </summary>
    public class BaseDePrueba : IDisposable
    {
        public const string Catalogo = "adPRUEBA";
        private readonly Servidor servidor;
        public string Ip { get { return "127.0.0.1," + servidor.Puerto; } }

        public BaseDePrueba()
        {
            string carpeta = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(carpeta, Catalogo + ".sql"), @"
CREATE TABLE MGW10008 (CIDDOCUMENTO INT, CFOLIO INT, CFECHA DATETIME, CTOTAL REAL, CREFERENCIA VARCHAR(20), CFECHAVENCIMIENTO DATETIME);
INSERT INTO MGW10008 VALUES (1, 15, '2026-01-31', 116, 'A&B', '1899-12-30'), (2, 16, '2026-02-01', 58, NULL, '2026-03-01');
CREATE TABLE MGW10010 (CIDDOCUMENTO INT, CIDMOVIMIENTO INT, CUNIDADES REAL);
INSERT INTO MGW10010 VALUES (1, 10, 2), (1, 11, 1.5), (2, 12, 1);");
            servidor = new Servidor(0, carpeta, false);
        }

        public Sql Abrir()
        {
            return new Sql(Ip, "COMPAC", Catalogo, "sa", "clave");
        }

        public void Dispose()
        {
            servidor.Dispose();
        }
    }
}
