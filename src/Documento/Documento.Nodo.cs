/*
 * Minimal XML element tree. Each node holds a name, a raw attribute string, inner text and ordered
 * children, and ToString renders the subtree with four spaces of indentation per depth. Paths such
 * as "A/B[1]" pick descendants by name and index. SetAtributoNodo and SetAtributosNodo use those
 * paths to change attributes, and they return false instead of throwing when a path does not
 * resolve. Attribute strings are stored and written as given, never parsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Utilidades.Documento
{
    public class Nodo
    {
        public string Nombre { get; set; }
        /// <summary>
        /// Written verbatim after the name and a space, so it must already be in name="value" form.
        /// </summary>
        public string Atributos { get; set; }
        public string TextoInterior { get; set; }
        private List<Nodo> lista;
        /// <summary>
        /// Depth shared by all nodes, because it is static; ToString raises it before rendering
        /// children and lowers it afterwards.
        /// </summary>
        private static int nivel;

        public Nodo(string nombre, string atributos, string textointerior)
        {
            this.Nombre = nombre;
            this.Atributos = atributos;
            this.TextoInterior = textointerior;
            this.lista = new List<Nodo>();
        }

        /// <summary>
        /// Rejects only a nameless node or adding a node directly to itself.
        /// </summary>
        public void AgregarNodo(Nodo nodo)
        {
            if (string.IsNullOrEmpty(nodo.Nombre))
            {
                throw new Exception("Solo se pueden agregar nodos con nombre");
            }

            if (this == nodo)
            {
                throw new Exception("No se permite agregar el mismo nodo");
            }
            lista.Add(nodo);
        }

        /// <summary>
        /// List.Insert throws ArgumentOutOfRangeException when posicion is negative or greater than
        /// the child count; there is no self check here.
        /// </summary>
        public void AgregarNodo(Nodo nodo, int posicion)
        {
            if (string.IsNullOrEmpty(nodo.Nombre))
            {
                throw new Exception("Solo se pueden agregar nodos con nombre");
            }
            lista.Insert(posicion, nodo);
        }

        private void AgregarSangria(ref StringBuilder resultado, int nivel)
        {
            for (int i = 0; i < nivel; i++)
            {
                resultado.Append("    ");
            }
        }

        /// <summary>
        /// A node with children or inner text gets open and close tags. Otherwise it self-closes,
        /// so name "A" with empty attributes renders "&lt;A /&gt;" and a newline.
        /// </summary>
        public override string ToString()
        {
            StringBuilder resultado = new StringBuilder("<").Append(this.Nombre).Append(" ").Append(this.Atributos);
            if (lista.Count > 0 || !string.IsNullOrEmpty(this.TextoInterior))
            {
                resultado.Append(">" + this.TextoInterior + "\n");
                // Children are indented one level deeper than the closing tag, which goes back to
                // the outer level.
                nivel++;
                foreach (Nodo nodo in lista)
                {
                    AgregarSangria(ref resultado, nivel);
                    resultado.Append(nodo.ToString());
                }
                nivel--;
                AgregarSangria(ref resultado, nivel);
                resultado.Append("</").Append(this.Nombre).Append(">\n");
            }
            else
            {
                resultado.Append("/>\n");
            }
            return resultado.ToString();
        }

        /// <summary>
        /// The search starts among this node's children, not the node itself. The bracket index is
        /// zero-based among siblings sharing the name and defaults to 0, so "Traslados/Traslado1"
        /// resolves from an Impuestos root. A missing name or index throws
        /// ArgumentOutOfRangeException, and an empty path returns null.
        /// </summary>
        private Nodo GetNodo(string ruta)
        {
            List<Nodo> actual = new List<Nodo>(lista);
            Nodo resultado = null;
            foreach (string node in ruta.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string node_name = node;
                int node_i = 0;
                if (node.Contains("["))
                {
                    int i = node.IndexOf('[') + 1;
                    node_i = Convert.ToInt32(node.Substring(i, node.IndexOf(']') - i));
                    node_name = node.Substring(0, i - 1);
                }
                resultado = (from n in actual
                             where n.Nombre == node_name
                             select n).ToList()[node_i];
                actual = (from n in actual
                          where n.Nombre == node_name
                          select n).ToList()[node_i].lista;
            }
            return resultado;
        }

        public bool SetAtributoNodo(string ruta, string atributo, string valor)
        {
            try
            {
                Nodo nodo = GetNodo(ruta);
                // The name is matched whole: at the start or after a space, and followed by an equals
                // sign and a quote.
                int atributoPos = (" " + nodo.Atributos).IndexOf(" " + atributo + "=\"");
                if (atributoPos >= 0)
                {
                    // The existing value ends at the quote that closes it. Everything from the
                    // attribute name up to that quote is removed before the new value is appended.
                    int valorPos = nodo.Atributos.IndexOf("\"", atributoPos + atributo.Length + 2);
                    // For Atributos 'a="1" b="2"' and atributo "b", atributoPos is 6 and the
                    // search for the closing quote starts at 9 and finds 10. Remove(6, 5) then
                    // leaves 'a="1" '.
                    nodo.Atributos = nodo.Atributos.Remove(atributoPos, valorPos - atributoPos + 1);
                }
                // Double quotes in the value become single quotes so they cannot end the
                // attribute; the attribute always moves to the end of the string.
                nodo.Atributos += " " + atributo + "=\"" + valor.Replace("\"", "'") + "\" ";
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Replaces the whole attribute string of the node at the path.
        /// </summary>
        public bool SetAtributosNodo(string ruta, string atributos)
        {
            try
            {
                Nodo nodo = GetNodo(ruta);
                nodo.Atributos = atributos;
                return true;
            }
            catch { return false; }
        }
    }
}
