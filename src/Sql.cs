/*
 * Wraps one SqlConnection and buffers each query's full result in a DataTable, with a cursor over
 * it. EjecutaQuery loads the rows and points at the first, siguienteFila advances, and the
 * getValorAtributo methods read columns of the current row as strings. Aplicativo calls
 * getAtributos and getAtributo, which call back into Aplicativo.getNombreCampo to write each
 * column as name="value". Most methods return a message, empty on success, instead of throwing;
 * the five-argument constructor throws instead. Only one result is held at a time, so each query
 * resets the cursor.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using System.IO;
using SaciLog;
using DSLCommon;

namespace Utilidades
{
    public class Sql
    {
        /// <summary>
        /// The @ placeholders are filled by plain string replacement in both the constructor and
        /// AbrirConexion.
        /// </summary>
        private const string sconexion = "Data Source=@ip\\@instancia;Initial Catalog=@catalog;Persist Security Info=True;User ID=@usuario;Password=@psw";
        private SqlConnection conexion;
        /// <summary>
        /// Row count of the last query; it stays at its old value if a query fails.
        /// </summary>
        public int TotalRegistros { get; private set; }
        private SqlDataReader dataReader;
        private DataTable dtResultado;
        private DataRow drFilaActual;
        /// <summary>
        /// Zero-based index of the current row in dtResultado; hayRegistros and the readers compare
        /// it to TotalRegistros.
        /// </summary>
        private int iFilaActual;

        private string cadenaConexion;
        public string CadenaConexion { get { return cadenaConexion; } }
        
        /// <summary>
        /// Opens nothing; AbrirConexion() reports missing session data until the five-argument
        /// overload has set the string.
        /// </summary>
        public Sql() { }

        /// <summary>
        /// The default instance name, in any case, is removed from the data source alone, so that it
        /// names the server alone.
        /// </summary>
        private string validateDefaultInstance(string cadenaCon){
            // For example, "Data Source=srv\\MSSQLSERVER;..." becomes "Data Source=srv;...". The
            // pattern only matches when Data Source is the first key, as it is in sconexion.
            if(cadenaCon.ToUpper().Contains("MSSQLSERVER"))
            {
                cadenaCon = System.Text.RegularExpressions.Regex.Replace(cadenaCon, @"^(Data Source=[^;]*)\\MSSQLSERVER;", "$1;",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
            return cadenaCon;
        }

        /// <summary>
        /// Unlike AbrirConexion, a failure here throws, with the underlying message and inner
        /// exception added to the text.
        /// </summary>
        public Sql(string ip, string instancia, string catalogo, string usuario, string contrasena)
        {
            try
            {
                cadenaConexion = sconexion.Replace("@ip", ip).Replace("@instancia", instancia).Replace
                    ("@catalog", catalogo).Replace("@usuario", usuario).Replace("@psw", contrasena);
                conexion = new SqlConnection(validateDefaultInstance(cadenaConexion));
                conexion.Open();
            }
            catch (Exception ex)
            {
                throw new Exception("Error al intentar abrir la conexión, verificar los parametros | Message: " 
                    + ex.Message + "| Inner: " + ex.InnerException);
            }
        }

        /// <summary>
        /// Cambia la cadena de conexion y la abre
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="instancia"></param>
        /// <param name="catalogo"></param>
        /// <param name="usuario"></param>
        /// <param name="contrasena"></param>
        /// <returns></returns>
        public string AbrirConexion(string ip, string instancia, string catalogo, string usuario, string contrasena)
        {
            cadenaConexion = sconexion.Replace("@ip", ip).Replace("@instancia", instancia).Replace
                    ("@catalog", catalogo).Replace("@usuario", usuario).Replace("@psw", contrasena);
           // The new string is stored even when a connection is already open. The open connection
           // is kept, so the new parameters take effect only after CerrarConexion and another
           // open.
           if(ExisteConexion())
           {
               return "";
           }
           try
           {
               conexion = new SqlConnection(validateDefaultInstance(cadenaConexion));
               conexion.Open();
               return "";
           }
           catch(Exception)
           {
               return "Error al abrir la conexión, revisar parametros";
           }
        }

        /// <summary>
        /// Abre la conexion con la cadena actual
        /// </summary>
        /// <returns></returns>
        public string AbrirConexion()
        {
            if (String.IsNullOrEmpty(cadenaConexion))
            {
                return "No se han especificado los datos para la sesión";
            }
            try
            {
                // An open connection is reused, so calling this repeatedly is harmless.
                if (!ExisteConexion())
                {
                    conexion = new SqlConnection(validateDefaultInstance(cadenaConexion));
                    conexion.Open();
                }
                return "";
            }
            catch (Exception)
            {
                return "Error al abrir la conexión";
            }
        }

        /// <summary>
        /// Cierra la conexión
        /// </summary>
        /// <returns></returns>
        public string CerrarConexion()
        {
            try
            {
                if(ExisteConexion())
                {
                    // ClearPool drops pooled connections for this connection string, so the next
                    // open builds a new physical connection.
                    SqlConnection.ClearPool(conexion);
                    this.conexion.Dispose();
                    this.conexion.Close();
                    // Setting the field to null makes ExisteConexion false, so AbrirConexion
                    // creates a new connection.
                    this.conexion = null;
                    return "";
                }
                else
                {
                    return "No se ha establecido ninguna conexión";
                }
            }
            catch (Exception)
            {
                return "Error al cerrar la conexión";
            }
        }

        /// <summary>
        /// Ejecuta el query que resiva como parámetro
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        public string EjecutaQuery(string query)
        {
            try
            {
                // Every query is preceded by setting READ UNCOMMITTED on the connection. The
                // recursive call skips that exact statement, so recursion stops after one level,
                // and its empty result is replaced by the real query's.
                if (query != "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED")
                {
                    EjecutaQuery("SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED");
                }
                dtResultado = new DataTable();
                SqlCommand cmdQuery = conexion.CreateCommand();
                cmdQuery.CommandText = query;
                // 0 removes the command timeout, so long queries wait indefinitely.
                cmdQuery.CommandTimeout = 0;
                // The previous reader is closed before a new one opens, because a connection
                // allows one open reader unless multiple active result sets are enabled; the
                // cursor is reset as well.
                if (dataReader != null)
                {
                    dataReader.Close();
                    iFilaActual = 0;
                }
                dataReader = cmdQuery.ExecuteReader();
                // Load reads the whole result, so every later read uses the buffered table, not
                // the reader.
                dtResultado.Load(dataReader);
                // A query that returns no rows leaves no current row, so hayRegistros turns false.
                this.TotalRegistros = dtResultado.Rows.Count;
                this.drFilaActual = TotalRegistros > 0 ? dtResultado.Rows[0] : null;
                return "";
            }
            catch (SqlException ex)
            {
                string strErrores = "";
                foreach (SqlError error in ex.Errors)
                    strErrores += "LineNumber: " + error.LineNumber + 
                        "\nMessage: " + error.Message + "\nError Number: " + error.Number;
                // Each SQL error's line, message and number is logged, the query text is written
                // through m_Debug, and the same text is returned to the caller.
                SaciLog.Logger.Write(new LogEntry("ErrorSQL " + strErrores, "Exception", 1, 1, TraceEventType.Error, "Utilidades SQL Ejecuta Query"));
                m_Debug("queryError", query);
                return strErrores;
            }
            catch (Exception)
            {
                // Other failures, such as a connection that was never opened, return only this
                // generic message and are not logged.
                return "No se pudo ejecutar el Query";
            }
        }

        /// <summary>
        /// False before any query has run, and after siguienteFila moves past the last row.
        /// </summary>
        public bool hayRegistros()
        {
            return this.dataReader != null && this.TotalRegistros > iFilaActual;
        }

        #region Atributos
        /// <summary>
        /// A failure on one field is skipped so the others are still written. A column missing from
        /// the result still appears with an empty value, because getValorAtributo returns "" for
        /// it.
        /// </summary>
        internal string getAtributos(Aplicativo app, params string[] campos) 
        {
            StringBuilder atributos = new StringBuilder();
            foreach (string campo in campos)
            {
                try
                {
                    atributos.Append(getAtributo(campo.Trim(), app));
                }
                catch { }
            }
            return atributos.ToString();
        }
        
        /// <summary>
        /// For campo "T_12NOMBRE" with value X1 and a lowercasing mapping, the result is
        /// 'nombre="X1" ' with a trailing space that separates it from the next pair.
        /// </summary>
        internal string getAtributo(string campo, Aplicativo app)
        {
            string result = string.Empty;
            try
            {
                string valorCampo = getValorAtributo(campo);
                result += app.getNombreCampo(campo) + "=\"";
                result += (string.IsNullOrEmpty(valorCampo)) ? string.Empty : valorCampo;
                result += "\" ";
            }
            catch { }
            return result;
        }

        internal string getValorAtributo(string campo)
        {
            // Dates on or before this one are written as an empty string; later dates use the
            // yyyy-MM-dd form.
            DateTime minValue = new DateTime(1899, 12, 30);
            if (this.dataReader != null && TotalRegistros > iFilaActual)
            {
                try
                {
                    // A column absent from the result reads as "" instead of throwing.
                    object vCampo = dtResultado.Columns.Contains(campo) ? drFilaActual[campo] : "";

                    string sCampo;

                    if (vCampo is DateTime)
                    {
                        if (((DateTime)vCampo) > minValue)
                        {
                            DateTime dtCampo = (DateTime)vCampo;
                            sCampo = dtCampo.ToString("yyyy-MM-dd");
                        }
                        else
                        {
                            sCampo = "";
                        }
                    }
                    else
                        sCampo = (vCampo is Double || vCampo is Decimal || vCampo is float) ? String.Format("{0:0.00000}", vCampo) : (vCampo.ToString());

                    return Util.ParseString2(sCampo.Trim());
                }
                catch
                {
                    // Returns null on a read failure, unlike the "" returned when there is no
                    // current row. getValorAtributoNumerico turns both into "0".
                    return null;
                }
            }
            else
            {
                return "";
            }
        }

        internal string getValorAtributoNumerico(string campo)
        {
            string atributo = this.getValorAtributo(campo);
            if (atributo == null || atributo == "")
            {
                atributo = "0";
            }
            return atributo;
        }

        /// <summary>
        /// Returns the raw ToString of the value, with no date or decimal formatting and no
        /// ParseString2 pass.
        /// </summary>
        internal string getValorAtributoCompuesto(string campo)
        {
            if (this.dataReader != null && TotalRegistros > iFilaActual)
            {
                try
                {
                    object vCampo = dtResultado.Columns.Contains(campo) ? drFilaActual[campo] : "";
                    return vCampo.ToString();
                }
                catch
                {
                    return "";
                }
            }
            else
            {
                return "";
            }
        }
        #endregion

        /// <summary>
        /// The index is pre-incremented even when the call fails. With 2 rows, the first call moves
        /// to 1 and returns true; the second moves to 2 and returns false, after which hayRegistros
        /// is false.
        /// </summary>
        public bool siguienteFila()
        {
            if (this.dataReader != null && this.TotalRegistros > ++iFilaActual)
            {
                drFilaActual = dtResultado.Rows[iFilaActual];
                return true;
            }
            return false;
        }

        public bool ExisteConexion()
        {
            // A connection that exists but has been broken or closed counts as absent, so the
            // Abrir methods replace it.
            return conexion != null && System.Data.ConnectionState.Open == this.conexion.State;
        }
    
        /// <summary>
        /// Writes only when the folder exists at the root of the current drive. Each '⌂' in texto
        /// starts a new line, and any error is ignored.
        /// </summary>
        public void m_Debug(string nombre, string texto) {
            try {
                if (System.IO.Directory.Exists("\\garlaria\\"))
                    System.IO.File.WriteAllLines("\\garlaria\\GARLARIA_" + nombre + ".txt", texto.Split(new char[] { '⌂' }));
            } catch { }
        }
    }
}
