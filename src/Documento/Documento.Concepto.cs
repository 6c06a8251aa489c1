/*
 * Builds the node tree for one line item. A Concepto element holds TotalesMovimiento, which
 * carries the tax subtree, and NoIdentificaciones/Identificacion, which carries Series, Lotes,
 * Pedimentos and DetPaquete. Those four take their inner text pre-rendered from the constructor.
 * Extra attributes join the tree when an Adicionales set is assigned to Adicional.
 */
namespace Utilidades.Documento
{
    public class Concepto
    {
        private Nodo TotalesMovimiento, Serie, Lotes, Pedimentos, DetPaquete;
        private Nodo NoIdentificaciones = new Nodo("NoIdentificaciones", "", ""), Identificacion = new Nodo("Identificacion", "", "");
        private Adicionales adicional;

        public Nodo Principal { get; set; }
        public Impuestos impuesto { get; set; }

        /// <summary>
        /// Each assignment appends the set's "Adicional" node to Principal, so assigning twice
        /// leaves two such children; the set must contain an "Adicional" key.
        /// </summary>
        public Adicionales Adicional
        {
            get
            {
                return adicional;
            }
            set
            {
                adicional = value;
                Principal.AgregarNodo(Adicional.getNodo("Adicional"));
            }
        }

        /// <summary>
        /// Child order here fixes render order: TotalesMovimiento before NoIdentificaciones, and
        /// Series, Lotes, Pedimentos, DetPaquete inside Identificacion.
        /// </summary>
        public Concepto(string atributos, string atributosTotalesMov, string NodosSeries, string NodosLotes, string NodosPedimentos, string NodosDetPaquete)
        {
            Principal = new Nodo("Concepto", atributos, "");
            TotalesMovimiento = new Nodo("TotalesMovimiento", atributosTotalesMov, "");
            impuesto = new Impuestos();
            Serie = new Nodo("Series", "", NodosSeries);
            Lotes = new Nodo("Lotes", "", NodosLotes);
            Pedimentos = new Nodo("Pedimentos", "", NodosPedimentos);
            DetPaquete = new Nodo("DetPaquete", "", NodosDetPaquete);
            Principal.AgregarNodo(TotalesMovimiento);
            Principal.AgregarNodo(NoIdentificaciones);
            TotalesMovimiento.AgregarNodo(impuesto.Principal);
            NoIdentificaciones.AgregarNodo(Identificacion);
            Identificacion.AgregarNodo(Serie);
            Identificacion.AgregarNodo(Lotes);
            Identificacion.AgregarNodo(Pedimentos);
            Identificacion.AgregarNodo(DetPaquete);
        }

        /// <summary>
        /// Has effect only when the assigned set has a "FUNCIONES" key, as AdicionalesADMDET does;
        /// it throws if Adicional was never assigned.
        /// </summary>
        public void agregarAtributosFunciones(string atributos)
        {
            Adicional.addAtributos("FUNCIONES", atributos);
        }
    }
}
