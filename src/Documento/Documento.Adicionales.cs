/*
 * Named sets of extra-attribute nodes, one set per kind of header or line. Each subclass
 * constructor registers nodes under table or section keys and then calls acomodarLlaves. That call
 * makes every node except "Adicional" and "Adicionales" a child of "Adicional", so text set
 * through setAtributos or addAtributos appears in the rendered tree. Callers address nodes by key,
 * while each node's Nombre is the element name written out.
 */
using System.Collections.Generic;

namespace Utilidades.Documento
{
    public class Adicionales
    {
        /// <summary>
        /// Key is what callers pass to setAtributos, addAtributos and getNodo; the value's Nombre
        /// is the XML element name.
        /// </summary>
        protected Dictionary<string, Nodo> Nodos = new Dictionary<string, Nodo>();
        /// <summary>
        /// Needs an "Adicional" entry or it throws KeyNotFoundException; children are appended in
        /// the dictionary's enumeration order.
        /// </summary>
        protected void acomodarLlaves()
        {
            foreach (string s in Nodos.Keys)
            {
                if (s != "Adicional" && s != "Adicionales")
                    Nodos["Adicional"].AgregarNodo(Nodos[s]);
            }
        }

        public int tipo {get; private set;}

        /// <summary>
        /// An unknown key throws KeyNotFoundException rather than returning null.
        /// </summary>
        public Nodo getNodo(string llave)
        {
            return Nodos[llave];
        }

        /// <summary>
        /// Replaces the node's whole attribute string; an unknown key is silently ignored.
        /// </summary>
        public void setAtributos(string llave,string atributos)
        {
            if (Nodos.ContainsKey(llave))
                Nodos[llave].Atributos = atributos;
        }
        /// <summary>
        /// Appends with no separator, so each piece must carry its own spacing, for example
        /// "a=\"1\" " followed by "b=\"2\" ".
        /// </summary>
        public void addAtributos(string llave, string atributos)
        {
            if (Nodos.ContainsKey(llave))
                Nodos[llave].Atributos += atributos;
        }
    }

    public class AdicionalesADM : Adicionales
    {
        /// <summary>
        /// Header set in which "Adicionales" wraps "Adicional", which then receives each table node
        /// and the "Funciones" node.
        /// </summary>
        public AdicionalesADM()
        {
            Nodos.Add("Adicionales", new Nodo("Adicionales", "", ""));
            Nodos.Add("Adicional", new Nodo("Adicional", "", ""));
            Nodos.Add("MGW10000", new Nodo("ADMPARAMETROS", "", ""));
            Nodos.Add("MGW10008", new Nodo("ADMDOCUMENTOS", "", ""));
            Nodos.Add("MGW10006", new Nodo("ADMCONCEPTOS", "", ""));
            Nodos.Add("MGW10007", new Nodo("ADMDOCUMENTOSMODELO", "", ""));
            Nodos.Add("MGW10009", new Nodo("ADMASOCCARGOSABONOS", "", ""));
            Nodos.Add("MGW10034", new Nodo("ADMMONEDAS", "", ""));
            Nodos.Add("MGW10002", new Nodo("ADMCLIENTES", "", ""));
            Nodos.Add("MGW10001", new Nodo("ADMAGENTES", "", ""));
            Nodos.Add("MGW10000A", new Nodo("ADMDIRECCIONEMPRESA", "", ""));
            

            Nodos.Add("MGW10008B", new Nodo("ADMDIRECCIONDOMENVIO", "", ""));
            Nodos.Add("MGW10055", new Nodo("ADMDPROYECTOS", "", ""));            
            Nodos.Add("MGW10045", new Nodo("ADMFOLIOSDIGITALES", "", ""));            
            Nodos.Add("MGW10011C", new Nodo("ADMDIRECCIONSUCURSAL", "", ""));


            Nodos.Add("Funciones", new Nodo("ADMFUNCIONES", "", ""));
            // acomodarLlaves skips "Adicionales", so it is linked here as the outer parent of
            // "Adicional".
            Nodos["Adicionales"].AgregarNodo(Nodos["Adicional"]);
            acomodarLlaves();
        }
    }

    public class AdicionalesADMDET : Adicionales
    {
        /// <summary>
        /// Line-level set with no "Adicionales" wrapper. Concepto.Adicional attaches its
        /// "Adicional" node directly under the concept, and the "FUNCIONES" key is the one
        /// Concepto.agregarAtributosFunciones writes to.
        /// </summary>
        public AdicionalesADMDET()
        {
            Nodos.Add("Adicional", new Nodo("Adicional", "", ""));
            Nodos.Add("MGW10010", new Nodo("ADMMOVIMIENTOS", "", ""));
            Nodos.Add("MGW10005", new Nodo("ADMPRODUCTOS", "", ""));
            Nodos.Add("MGW10003", new Nodo("ADMALMACENES", "", ""));
            Nodos.Add("FUNCIONES", new Nodo("ADMFUNCIONESDETALLE", "", ""));
            acomodarLlaves();
        }
    }

    public class AdicionalesNOM : Adicionales
    {
        /// <summary>
        /// Same two-level shape as AdicionalesADM: "Adicionales" holds "Adicional", which holds
        /// each remaining node.
        /// </summary>
        public AdicionalesNOM()
        {
            Nodos.Add("Adicionales", new Nodo("Adicionales", "", ""));
            Nodos.Add("Adicional", new Nodo("Adicional", "", ""));
            Nodos.Add("NOM10001", new Nodo("NOMEMPLEADOS", "", ""));
            Nodos.Add("NOM10035", new Nodo("NOMREGISTROSPATRONALES", "", ""));
            Nodos.Add("NOM10006", new Nodo("NOMPUESTOS", "", ""));
            Nodos.Add("NOM10003", new Nodo("NOMDEPARTAMENTOS", "", ""));
            Nodos.Add("NOM10000", new Nodo("NOMEMPRESAS", "", ""));
            Nodos.Add("NOM10023", new Nodo("NOMTIPOSPERIODOS", "", ""));
            Nodos.Add("NOM10002", new Nodo("NOMPERIODOS", "", ""));
            Nodos.Add("NOM10043", new Nodo("NOMSOBRERECIBOS", "", ""));
            Nodos.Add("NOM10032", new Nodo("NOMTURNOS", "", ""));
            Nodos.Add("NOMFUNCIONES", new Nodo("NOMFUNCIONES", "", ""));
            Nodos["Adicionales"].AgregarNodo(Nodos["Adicional"]);
            acomodarLlaves();
        }
    }

    public class AdicionalesNOMDET : Adicionales
    {
        /// <summary>
        /// Like AdicionalesADMDET, there is no wrapper; acomodarLlaves runs after "Adicional" is
        /// added, so the earlier entries still become its children.
        /// </summary>
        public AdicionalesNOMDET()
        {
            Nodos.Add("NOM10008", new Nodo("NOMMOVIMIENTOS", "", ""));
            Nodos.Add("NOM10004", new Nodo("NOMCONCEPTOS", "", ""));
            Nodos.Add("NOM10017", new Nodo("NOMTARJETASMOVTOSPERMANENTES", "", ""));
            Nodos.Add("NOM10040", new Nodo("NOMTARJETASCREDITOS", "", ""));
            Nodos.Add("Adicional", new Nodo("Adicional", "", ""));
            acomodarLlaves();
        }
    }
}
