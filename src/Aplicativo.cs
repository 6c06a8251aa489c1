/*
 * Base class for query builders. They map table columns to SQL aliases and XML attribute names,
 * then turn the current row of a Sql query into attribute strings on a shared document tree.
 * Derived types register table/column pairs with agruparCampos, which fills dicCampos with a
 * select list per table and dicAtributos with an alias-to-name map. After a query runs on
 * conexion, setAdicionalesTDocumento or setAdicionalesConcepto split those lists back into
 * aliases. They then ask Sql.getAtributos for name="value" pairs, and Sql resolves each name by
 * calling back into getNombreCampo. The XML helpers merge the attributes of several sibling
 * fragments into one flat attribute string, and both merging helpers reuse the same XmlDocument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace Utilidades
{
    public abstract class Aplicativo
    {
        #region Variables
        /// <summary>
        /// dicCampos maps a table to its comma-joined "tabla.campo as alias" list. dicAtributos
        /// maps an alias, or a caller-chosen name, to the attribute name written out.
        /// </summary>
        private Dictionary<string, string> dicCampos = new Dictionary<string, string>(),
        dicAtributos = new Dictionary<string, string>();

        /// <summary>
        /// Shared with derived classes; every getAtributo/getValor helper below reads the current
        /// row of whatever query last ran on it.
        /// </summary>
        protected Sql conexion;
        protected enum Modo { PRIMERO = 1, SEGUNDO = 2 }
        /// <summary>
        /// Tree that setAdicionalesTDocumento and the SetValorAtrubuto/SetAtributos helpers write
        /// into.
        /// </summary>
        protected Documento.TDocumento documento = new Utilidades.Documento.TDocumento();
        #endregion

        #region Variables Usadas en FUNCIONESXML
        private XmlDocument XDocto = new XmlDocument();
        #endregion

        #region Variables estaticas para mapeo en consultas SQL
        /// <summary>
        /// When true, getNombreCampo lowercases every name it returns, including aliases that have
        /// no mapping.
        /// </summary>
        protected bool cambiarMinusculas = true;
        #endregion

        #region Funciones Abstractas
        public abstract string QueryGenerico(string llave, string campos, int modo, string printvaluecero, string camposRDL = "");

        public abstract void SetEmpresa(string aEmpresa);

        #endregion

        #region Constructor
        public Aplicativo(Sql conexion)
        {
            this.conexion = conexion;
        }
        #endregion

        #region Funciones 
        /// <summary>
        /// Later calls replace an existing mapping, whereas agruparCampos keeps the first mapping
        /// for an alias.
        /// </summary>
        protected void agregarCampoAtributo(string nombre, string nombreXML)
        {

            if (!dicAtributos.ContainsKey(nombre))
                dicAtributos.Add(nombre, nombreXML);
            else
                dicAtributos[nombre] = nombreXML;
        }

        /// <summary>
        /// The array is read as alternating table, column entries once blank entries are dropped,
        /// so an odd count after filtering makes campos[i + 1] throw.
        /// </summary>
        protected void agruparCampos(string[] campos)
        {
            // Blank entries are removed before pairing, so { "ABC12", " ", "NOMBRE" } pairs table
            // ABC12 with column NOMBRE; kept entries are not trimmed.
            campos = (from c in campos where !string.IsNullOrEmpty(c.Trim()) select c).ToArray();

            for (int i = 0; i < campos.Length; i += 2)
            {
                // The alias is "T_" plus the table's last two characters plus the column; table
                // "ABC12" with column "NOMBRE" gives "T_12NOMBRE". Two tables sharing their last
                // two characters produce the same alias for the same column.
                string alias = "T_" + campos[i].Substring(campos[i].Length - 2) + campos[i + 1];
                if (dicCampos.ContainsKey(campos[i]))
                {
                    // The Contains check keeps repeated registrations of the same pair from
                    // appending a duplicate select item.
                    if (!dicCampos[campos[i]].Contains(campos[i] + "." + campos[i + 1] + " as " + alias))
                        dicCampos[campos[i]] += "," + campos[i] + "." + campos[i + 1] + " as " + alias;
                }
                else
                    dicCampos.Add(campos[i], campos[i] + "." + campos[i + 1] + " as " + alias);

                // The alias maps back to the bare column name, which becomes the XML attribute
                // name.
                if (!dicAtributos.ContainsKey(alias))
                    dicAtributos.Add(alias, campos[i + 1]);
            }
        }

        /// <summary>
        /// An unregistered table yields an empty string, which later splits into no aliases and so
        /// produces an empty attribute string.
        /// </summary>
        protected string getCamposTabla(string tabla)
        {
            return dicCampos.ContainsKey(tabla) ? dicCampos[tabla] : string.Empty;
        }

        protected void setAdicionalesTDocumento(string[] tablas)
        {
            foreach (string tabla in tablas)
            {
                string[] valores = new string[] { ",", " as " };
                // Splitting "A.X as T_12X,A.Y as T_12Y" on "," and " as " gives "A.X", "T_12X",
                // "A.Y", "T_12Y". Keeping the entries that contain "T_" leaves only the aliases,
                // which are the column names in the query result.
                string[] campos = (from c in getCamposTabla(tabla).Split(valores, StringSplitOptions.RemoveEmptyEntries)
                                   where c.Contains("T_")
                                   select c).ToArray();
                // Replaces that table node's attributes with values from the current row;
                // setAtributos ignores tables the document's Adicional set has no key for.
                documento.Adicional.setAtributos(tabla, getAtributosTabla(campos));
            }
        }

        /// <summary>
        /// Same as setAdicionalesTDocumento, but it writes into the concept's set, so
        /// concepto.Adicional must already be assigned or the call throws.
        /// </summary>
        protected void setAdicionalesConcepto(string[] tablas, Documento.Concepto concepto)
        {
            foreach (string tabla in tablas)
            {
                string[] valores = new string[] { ",", " as " };
                string[] campos = (from c in getCamposTabla(tabla).Split(valores, StringSplitOptions.RemoveEmptyEntries)
                                   where c.Contains("T_")
                                   select c).ToArray();
                concepto.Adicional.setAtributos(tabla, getAtributosTabla(campos));
            }
        }

        /// <summary>
        /// Values come from whatever row the Sql cursor is on when this is called.
        /// </summary>
        protected string getAtributosTabla(params string[] campos)
        {
            return conexion.getAtributos(this, campos);
        }

        protected string getAtributo(string atributo)
        {
            return conexion.getAtributo(atributo, this);
        }

        protected string getValorAtributo(string atributo)
        {            
            return conexion.getValorAtributo(atributo);
        }

        /// <summary>
        /// Returns "0" when the column value is null or empty.
        /// </summary>
        protected string getValorAtributoNumerico(string atributo)
        {
            return conexion.getValorAtributoNumerico(atributo);
        }

        protected string getValorAtributoCompuesto(string atributo)
        {
            return conexion.getValorAtributoCompuesto(atributo);
        }

        /// <summary>
        /// An alias with no mapping falls back to itself. For example, "T_12NOMBRE" registered
        /// through agruparCampos returns "nombre" while cambiarMinusculas is true.
        /// </summary>
        public string getNombreCampo(string alias)
        {
            string retorno = dicAtributos.ContainsKey(alias) ? dicAtributos[alias] : alias;

            return (cambiarMinusculas) ? retorno.ToLower() : retorno;
        }
        #endregion

        #region Funciones XML
        /// <summary>
        /// The fragments are wrapped in a root element so that several sibling elements parse as
        /// one document; malformed input throws XmlException. Only attributes of top-level elements
        /// are read. Same-named attributes are joined with ", ", so &lt;a x="1"/&gt;&lt;b
        /// x="2"/&gt; yields x="1, 2", and values are escaped with SecurityElement.Escape.
        /// </summary>
        protected string getAtributosXML(string sXml)
        {
            StringBuilder atributos = new StringBuilder();
            Dictionary<string, string> attrs = new Dictionary<string, string>();

            XDocto.LoadXml("<XML>" + sXml + "</XML>");

            foreach (XmlNode node in XDocto.SelectNodes("/XML/*"))
            {
                foreach (XmlAttribute attr in node.Attributes)
                {
                    if(attrs.ContainsKey(attr.Name))
                        attrs[attr.Name] = attrs[attr.Name] + ", " + attr.Value;
                    else
                        attrs.Add(attr.Name, attr.Value);

                }
            }

            //Procesar los valores de los atributos, por si hay valores diferentes que deban ser unidos

            foreach (KeyValuePair<string, string> attr in attrs)
                atributos.Append(attr.Key).Append("=\"").Append(System.Security.SecurityElement.Escape(attr.Value)).Append("\" ");

            return atributos.ToString();
        }

        /// <summary>
        /// Works like getAtributosXML, but each value has trailing decimal zeros trimmed.
        /// Attributes whose name contains "Porcentaje" keep their text unchanged when version is
        /// "3.3".
        /// </summary>
        protected string getAtributosXMLDeleteZeros(string sXml, string version)
        {
            StringBuilder atributos = new StringBuilder();
            Dictionary<string, string> attrs = new Dictionary<string, string>();

            XDocto.LoadXml("<XML>" + sXml + "</XML>");

            foreach (XmlNode node in XDocto.SelectNodes("/XML/*"))
            {
                foreach (XmlAttribute attr in node.Attributes)
                {
                    if (attrs.ContainsKey(attr.Name))
                    {
                        //Modificación para que al regresar el porcentaje impuesto, no sea en texto abreviado.
                        if (attr.Name.Contains("Porcentaje") && version == "3.3") attrs[attr.Name] = attrs[attr.Name] + ", " + attr.Value;
                        else attrs[attr.Name] = attrs[attr.Name] + ", " + deleteRightZeros(attr.Value);
                    }
                        
                    else
                    {
                        //Modificación para que al regresar el porcentaje impuesto, no sea en texto abreviado.
                        if (attr.Name.Contains("Porcentaje") && version == "3.3") attrs.Add(attr.Name, attr.Value);
                        else attrs.Add(attr.Name, deleteRightZeros(attr.Value));
                    }
                }
            }

            //Procesar los valores de los atributos, por si hay valores diferentes que deban ser unidos

            foreach (KeyValuePair<string, string> attr in attrs)
                atributos.Append(attr.Key).Append("=\"").Append(System.Security.SecurityElement.Escape(attr.Value)).Append("\" ");

            return atributos.ToString();
        }

        /// <summary>
        /// Values without a '.' are returned unchanged, so "100" keeps its zeros.
        /// </summary>
        private string deleteRightZeros(string dato)
        {
            int i = dato.Length;
            if (dato.Contains("."))
            {
                // Walks back from the end, moving the cut point left over each '0'. It stops at
                // the first other character, and if that character is the '.', the point is cut as
                // well. "12.500" becomes "12.5" and "7.000" becomes "7".
                for (int j = dato.Length; j > 0; j--)
                {
                    if (dato[j-1] == '0')
                        i = j-1;
                    else
                        if (dato[j-1] == '.')
                        {
                            i = j-1;
                            break;
                        }
                        else
                            break;
                }
                return dato.Substring(0, i);
            }
            else
                return dato;
        }

        /// <summary>
        /// Each fragment ending in "/&gt;" adds one entry numbered from 1, e.g.
        /// sNombreAtributo1=..., sNombreAtributo2=.... The value is the token that follows the first
        /// attribute's name after splitting on spaces and "=".
        /// </summary>
        protected string getAtributosXML(string sXml, string sNombreAtributo)
        {
            StringBuilder atributos = new StringBuilder();
            // Splitting <N a="5"/><N a="6"/> on "/>" gives two fragments. Splitting <N a="5" on
            // spaces and "=" gives "<N", "a" and "5" still in its quotes, so index 2 keeps the
            // quotes, and a fragment with fewer than three parts throws.
            string[] arrNodos = sXml.Split(new string[] { "/>" }, StringSplitOptions.RemoveEmptyEntries);
            int intContador = 1;
            foreach (string strNodo in arrNodos)
            {
                string[] arrPartesNodo = strNodo.Split(new string[] { " ", "=" }, StringSplitOptions.RemoveEmptyEntries);
                atributos.Append(sNombreAtributo).Append(intContador).Append("=" + arrPartesNodo[2] + " ");
                intContador++;
            }
            // Drops the single trailing space left after the last entry.
            atributos.Length = atributos.Length > 0 ? atributos.Length - 1 : atributos.Length;

            return atributos.ToString();
        }

        protected bool SetValorAtrubuto(string ruta, string valor, string atributo)
        {
            return documento.SetValorAtrubuto(ruta, valor, atributo);
        }

        protected bool SetAtributos(string ruta, string atributos)
        {
            return documento.SetAtributos(ruta, atributos);
        }
        #endregion
    }
}
