// Stand-in for SQL Server: a small server that System.Data.SqlClient really connects to over TDS
// on TCP 127.0.0.1, with the SQL Server Browser's instance look-up on UDP 127.0.0.1:1434. It
// speaks pre-login (no encryption), login (taking the catalog) and SQL batches, and hands the SQL
// to SQLite: one in-memory database per catalog, seeded from <catalog>.sql in its data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public class Servidor : IDisposable
    {
        private readonly TcpListener tcp;
        private readonly UdpClient udp;
        private readonly string carpeta;
        /// <summary>
        /// Each catalog gets its own in-memory SQLite database, seeded when first used and kept
        /// until Dispose. A catalog without a seed file opens as an empty database, whereas SQL
        /// Server refuses a login to a database that does not exist.
        /// </summary>
        private readonly Dictionary<string, SqliteConnection> bases = new Dictionary<string, SqliteConnection>(StringComparer.OrdinalIgnoreCase);

        public int Puerto { get { return ((IPEndPoint)tcp.LocalEndpoint).Port; } }

        /// <summary>
        /// Arguments: the TCP port (1433 when none) and the data folder (the current one when none).
        /// </summary>
        public static void Main(string[] args)
        {
            var servidor = new Servidor(args.Length > 0 ? int.Parse(args[0]) : 1433, args.Length > 1 ? args[1] : ".", true);
            Console.WriteLine("SQL Server stand-in on 127.0.0.1," + servidor.Puerto + " (browser on UDP 1434)");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Port 0 takes a free port. With browser, the instance look-up is answered on UDP 1434.
        /// </summary>
        public Servidor(int puerto, string carpeta, bool browser)
        {
            this.carpeta = carpeta;
            tcp = new TcpListener(IPAddress.Loopback, puerto);
            tcp.Start();
            Iniciar(() => { while (true) { TcpClient cliente = tcp.AcceptTcpClient(); Iniciar(() => Atender(cliente)); } });
            if (browser)
            {
                udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 1434));
                Iniciar(Browser);
            }
        }

        private static void Iniciar(Action accion)
        {
            new Thread(() => { try { accion(); } catch (Exception) { } }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            tcp.Stop();
            if (udp != null) udp.Dispose();
            lock (bases) foreach (SqliteConnection db in bases.Values) db.Dispose();
        }

        /// <summary>
        /// A CLNT_UCAST_INST request (0x04, instance name) gets SVR_RESP (0x05, length, text) naming
        /// this server's TCP port.
        /// </summary>
        private void Browser()
        {
            while (true)
            {
                IPEndPoint remoto = null;
                byte[] pedido = udp.Receive(ref remoto);
                if (pedido.Length < 2 || pedido[0] != 0x04) continue;
                string instancia = Encoding.ASCII.GetString(pedido, 1, pedido.Length - 1).TrimEnd('\0');
                // Answers for whatever instance name is asked, always with this port, whereas the
                // SQL Server Browser answers only for installed instances.
                byte[] texto = Encoding.ASCII.GetBytes("ServerName;" + Dns.GetHostName() + ";InstanceName;" + instancia
                    + ";IsClustered;No;Version;15.0.2000.5;tcp;" + Puerto + ";;");
                var respuesta = new byte[texto.Length + 3];
                respuesta[0] = 0x05;
                BitConverter.GetBytes((ushort)texto.Length).CopyTo(respuesta, 1);
                texto.CopyTo(respuesta, 3);
                udp.Send(respuesta, respuesta.Length, remoto);
            }
        }

        private void Atender(TcpClient cliente)
        {
            using (cliente)
            {
                NetworkStream red = cliente.GetStream();
                string catalogo = "";
                byte tipo;
                byte[] datos;
                while ((datos = Leer(red, out tipo)) != null)
                {
                    var salida = new BinaryWriter(new MemoryStream());
                    switch (tipo)
                    {
                        case 0x12: // pre-login: version 15, encryption not supported, no instance check, no MARS
                            // No encryption is offered, so a client that requires it cannot
                            // connect, unlike SQL Server.
                            salida.Write(new byte[] { 0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF,
                                15, 0, 0x07, 0xD0, 0, 0, 2, 0, 0 });
                            break;
                        case 0x10: // login 7: the catalog's offset and length in characters are at 68 and 70
                            // Only the catalog is read from the login. User and password go
                            // unchecked, so any credentials connect, unlike SQL Server.
                            catalogo = Encoding.Unicode.GetString(datos, BitConverter.ToUInt16(datos, 68), 2 * BitConverter.ToUInt16(datos, 70));
                            Token(salida, 0xE3, w => { w.Write((byte)1); Texto(w, catalogo, false); Texto(w, "", false); });
                            Token(salida, 0xAD, w => { w.Write(new byte[] { 1, 0x74, 0, 0, 4 }); Texto(w, "SQL Server", false); w.Write(new byte[] { 15, 0, 0, 0 }); });
                            Done(salida, 0, 0);
                            break;
                        case 0x01: // SQL batch: ALL_HEADERS, then the text
                            int cabeceras = BitConverter.ToInt32(datos, 0);
                            Lote(salida, catalogo, Encoding.Unicode.GetString(datos, cabeceras, datos.Length - cabeceras));
                            break;
                        case 0x06: // attention
                            Done(salida, 0x20, 0);
                            break;
                        default:
                            continue;
                    }
                    Enviar(red, ((MemoryStream)salida.BaseStream).ToArray());
                }
            }
        }

        /// <summary>
        /// Reads one message, which may come in several packets; null when the client is gone.
        /// </summary>
        private static byte[] Leer(Stream red, out byte tipo)
        {
            var mensaje = new MemoryStream();
            var cabecera = new byte[8];
            tipo = 0;
            do
            {
                if (red.ReadAtLeast(cabecera, 8, false) < 8) return null;
                tipo = cabecera[0];
                var datos = new byte[(cabecera[2] << 8 | cabecera[3]) - 8];
                if (red.ReadAtLeast(datos, datos.Length, false) < datos.Length) return null;
                mensaje.Write(datos);
            } while ((cabecera[1] & 1) == 0);
            return mensaje.ToArray();
        }

        /// <summary>
        /// Sends a tabular response in packets of at most 4096 bytes, the last one marked end of message.
        /// </summary>
        private static void Enviar(Stream red, byte[] datos)
        {
            int inicio = 0;
            byte paquete = 1;
            do
            {
                int n = Math.Min(4088, datos.Length - inicio);
                red.Write(new byte[] { 4, (byte)(inicio + n == datos.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, paquete++, 0 });
                red.Write(datos, inicio, n);
                inicio += n;
            } while (inicio < datos.Length);
        }

        private static void Token(BinaryWriter salida, byte token, Action<BinaryWriter> cuerpo)
        {
            var w = new BinaryWriter(new MemoryStream());
            cuerpo(w);
            byte[] datos = ((MemoryStream)w.BaseStream).ToArray();
            salida.Write(token);
            salida.Write((ushort)datos.Length);
            salida.Write(datos);
        }

        /// <summary>
        /// B_VARCHAR (length in a byte) or US_VARCHAR (length in two bytes), in UTF-16.
        /// </summary>
        private static void Texto(BinaryWriter w, string texto, bool largo)
        {
            if (largo) w.Write((ushort)texto.Length); else w.Write((byte)texto.Length);
            w.Write(Encoding.Unicode.GetBytes(texto));
        }

        private static void Done(BinaryWriter w, ushort estado, long filas)
        {
            w.Write((byte)0xFD);
            w.Write(estado);
            w.Write((ushort)0);
            w.Write(filas);
        }

        private SqliteConnection Base(string catalogo)
        {
            lock (bases)
            {
                SqliteConnection db;
                if (!bases.TryGetValue(catalogo, out db))
                {
                    db = new SqliteConnection("Data Source=:memory:");
                    db.Open();
                    string semilla = Path.Combine(carpeta, catalogo + ".sql");
                    if (File.Exists(semilla)) Ejecutar(db, File.ReadAllText(semilla));
                    bases[catalogo] = db;
                }
                return db;
            }
        }

        private static void Ejecutar(SqliteConnection db, string sql)
        {
            using (SqliteCommand cmd = db.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// SET statements are session options, accepted with done. Other SQL runs on SQLite and
        /// comes back as result sets, a count, or an error token.
        /// </summary>
        private void Lote(BinaryWriter salida, string catalogo, string sql)
        {
            SqliteConnection db = Base(catalogo);
            lock (db)
            {
                try
                {
                    if (sql.TrimStart().StartsWith("SET ", StringComparison.OrdinalIgnoreCase))
                    {
                        // Every SET succeeds, but only READ UNCOMMITTED has an effect, whereas SQL
                        // Server applies each option.
                        if (sql.ToUpperInvariant().Contains("READ UNCOMMITTED")) Ejecutar(db, "PRAGMA read_uncommitted = 1");
                        Done(salida, 0, 0);
                        return;
                    }
                    using (SqliteCommand cmd = db.CreateCommand())
                    {
                        // SQLite runs the batch as written, so T-SQL that SQLite rejects gives an
                        // error where SQL Server would not.
                        cmd.CommandText = sql;
                        using (SqliteDataReader lector = cmd.ExecuteReader())
                        {
                            bool mas;
                            do
                            {
                                long filas = lector.FieldCount > 0 ? Filas(salida, lector) : -1;
                                mas = lector.NextResult();
                                Done(salida, (ushort)(0x10 | (mas ? 1 : 0)), filas >= 0 ? filas : lector.RecordsAffected);
                            } while (mas);
                        }
                    }
                }
                catch (Exception ex)
                {
                    salida.BaseStream.SetLength(0);
                    Token(salida, 0xAA, w =>
                    {
                        // The number is SQLite's error code, or 50000, rather than a SQL Server
                        // message number.
                        w.Write(ex is SqliteException ? ((SqliteException)ex).SqliteErrorCode : 50000);
                        w.Write(new byte[] { 1, 16 });
                        Texto(w, ex.Message, true);
                        Texto(w, "", false);
                        Texto(w, "", false);
                        w.Write(1);
                    });
                    Done(salida, 0x02, 0);
                }
            }
        }

        /// <summary>
        /// Declared DATETIME or DATE: datetime; REAL, FLOAT, DOUBLE, DECIMAL, NUMERIC: float; INT,
        /// INTEGER: int; others: nvarchar.
        /// </summary>
        private static byte Tipo(string declarado)
        {
            declarado = declarado.ToUpperInvariant();
            if (declarado.Contains("DATE")) return 0x6F;
            if (declarado.Contains("INT")) return 0x26;
            foreach (string real in new[] { "REAL", "FLOA", "DOUB", "DEC", "NUM" })
                if (declarado.Contains(real)) return 0x6D;
            return 0xE7;
        }

        private static long Filas(BinaryWriter w, SqliteDataReader lector)
        {
            var tipos = new byte[lector.FieldCount];
            w.Write((byte)0x81);
            w.Write((ushort)tipos.Length);
            for (int i = 0; i < tipos.Length; i++)
            {
                tipos[i] = Tipo(lector.GetDataTypeName(i));
                w.Write(0u);
                w.Write((ushort)1); // nullable
                w.Write(tipos[i]);
                // Any other declared type, VARCHAR(20) included, is described as nvarchar of 8000
                // bytes, not as SQL Server would describe it.
                if (tipos[i] == 0xE7) w.Write(new byte[] { 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 }); // 8000 bytes, Latin1_General_CI_AS
                else w.Write((byte)(tipos[i] == 0x26 ? 4 : 8));
                Texto(w, lector.GetName(i), false);
            }
            long filas = 0;
            for (; lector.Read(); filas++)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < tipos.Length; i++)
                {
                    bool nulo = lector.IsDBNull(i);
                    if (tipos[i] == 0xE7)
                    {
                        byte[] texto = nulo ? new byte[0] : Encoding.Unicode.GetBytes(lector.GetString(i));
                        w.Write(nulo ? (ushort)0xFFFF : (ushort)texto.Length);
                        w.Write(texto);
                    }
                    else if (nulo) w.Write((byte)0);
                    else if (tipos[i] == 0x26) { w.Write((byte)4); w.Write(lector.GetInt32(i)); }
                    else if (tipos[i] == 0x6D) { w.Write((byte)8); w.Write(lector.GetDouble(i)); }
                    else
                    {
                        // days since 1900-01-01, then three-hundredths of a second
                        DateTime fecha = lector.GetDateTime(i);
                        w.Write((byte)8);
                        w.Write((fecha.Date - new DateTime(1900, 1, 1)).Days);
                        w.Write((uint)(fecha.TimeOfDay.Ticks * 3 / 100000));
                    }
                }
            }
            return filas;
        }
    }
}
