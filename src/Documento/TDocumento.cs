/*
 * Builds an electronic commercial document as a fixed tree of Nodo objects rooted at "Documento",
 * whose skeleton is wired once in the constructor. Concepts and an optional Adicionales node are
 * attached to that tree later. Attribute setters forward a path and values to the root node.
 * ToString renders the whole tree from that root.
 */
using System.Collections.Generic;

namespace Utilidades.Documento
{
    public class TDocumento
    {
        // Esta clase genera Documentos Comerciales Electronicos
        ///Nodos de encabezado del Documento
        Nodo Principal = new Nodo("Documento", "", "");
        Nodo DocumentoComercial = new Nodo("DocumentoComercial", "", "");
        Nodo IdentificacionComercial = new Nodo("IdentificacionComercial", "", "");
        Nodo Llave = new Nodo("Llave", "", "");
        ///Nodos de Emisor el Documento
        Nodo Emisor = new Nodo("Emisor", "", "");
        Nodo DomicilioFiscal = new Nodo("DomicilioFiscal", "", "");
        Nodo ExpedidoEn = new Nodo("ExpedidoEn", "", "");
        ///Nodos del Receptor del Documento
        Nodo Receptor = new Nodo("Receptor", "", "");
        Nodo Domicilio = new Nodo("Domicilio", "", "");
        ///Nodos del Totales del Documento
        Nodo Totales = new Nodo("Totales", "", "");
        
        Adicionales adicionales;
        public Impuestos Impuesto { get; private set; }
        /// <summary>
        /// Each assignment appends a further Adicionales node to DocumentoComercial, after the
        /// children added by the constructor.
        /// </summary>
        public Adicionales Adicional { get { return adicionales; } set { adicionales = value; DocumentoComercial.AgregarNodo(adicionales.getNodo("Adicionales")); } }

        ///Nodos de los Conceptos del Documento
        Nodo Conceptos = new Nodo("Conceptos", "", "");
        List<Concepto> lsConceptos = new List<Concepto>();
        /// <summary>
        /// Impuesto must be created before Totales adopts Impuesto.Principal; reversing these steps
        /// would read a null property.
        /// </summary>
        public TDocumento()
        {
            this.Impuesto = new Impuestos();
            DocumentoComercial.AgregarNodo(IdentificacionComercial);
            DocumentoComercial.AgregarNodo(Emisor);
            DocumentoComercial.AgregarNodo(Receptor);
            DocumentoComercial.AgregarNodo(Totales);
            DocumentoComercial.AgregarNodo(Conceptos);
            IdentificacionComercial.AgregarNodo(Llave);
            Emisor.AgregarNodo(DomicilioFiscal);
            Emisor.AgregarNodo(ExpedidoEn);
            Receptor.AgregarNodo(Domicilio);
            Totales.AgregarNodo(Impuesto.Principal);
            Principal.AgregarNodo(DocumentoComercial);
        }
        /// <summary>
        /// The concept is kept both in lsConceptos and, through its Principal node, under
        /// Conceptos.
        /// </summary>
        public void AgregarConcepto(Concepto concepto)
        {
            lsConceptos.Add(concepto);
            Conceptos.AgregarNodo(concepto.Principal);
        }

        public override string ToString()
        {
            return Principal.ToString();
        }
        /// <summary>
        /// Callers pass valor before atributo, but Nodo.SetAtributoNodo takes atributo first, so
        /// the arguments are swapped here.
        /// </summary>
        public bool SetValorAtrubuto(string ruta,string valor,string atributo)
        {
            return Principal.SetAtributoNodo(ruta,atributo,valor);
        }
        public bool SetAtributos(string ruta, string atributos)
        {
            return Principal.SetAtributosNodo(ruta, atributos);
        }
        /// <summary>
        /// Replaces the root's whole attribute string and reports true without checking anything,
        /// unlike the path-based overload.
        /// </summary>
        public bool SetAtributos(string atributos)
        {
            Principal.Atributos = atributos;
            return true;
        }
    }
}
