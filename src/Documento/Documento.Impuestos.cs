/*
 * Tax subtree of a line: Impuestos holds Retenciones with two fixed slots and Traslados with
 * three. Each slot is an empty element until its attributes are filled. Numbered setters fill the
 * fixed slots, while AgregarRetencion and AgregarTraslado append extra elements after them.
 */
namespace Utilidades.Documento
{
    public class Impuestos
    {
        private Nodo Retenciones = new Nodo("Retenciones", "", "");
        private Nodo Traslados = new Nodo("Traslados", "", "");

        private Nodo Retencion1 = new Nodo("Retencion1", "", "");
        private Nodo Retencion2 = new Nodo("Retencion2", "", "");

        private Nodo Traslado1 = new Nodo("Traslado1", "", "");
        private Nodo Traslado2 = new Nodo("Traslado2", "", "");
        private Nodo Traslado3 = new Nodo("Traslado3", "", "");

        public Nodo Principal { get; set; }

        public Impuestos()
        {
            Principal = new Nodo("Impuestos", "", "");

            Principal.AgregarNodo(Retenciones);
            Principal.AgregarNodo(Traslados);
            Retenciones.AgregarNodo(Retencion1);
            Retenciones.AgregarNodo(Retencion2);
            Traslados.AgregarNodo(Traslado1);
            Traslados.AgregarNodo(Traslado2);
            Traslados.AgregarNodo(Traslado3);
        }

        /// <summary>
        /// Replaces the attribute string of the Impuestos element itself; the result is always
        /// true.
        /// </summary>
        public bool setAtributos(string atributos)
        {
            Principal.Atributos = atributos;
            return true;
        }

        /// <summary>
        /// Only 1 and 2 map to slots; any other number changes nothing and returns false.
        /// </summary>
        public bool SetAtributosRetencion(string atributos, int numeroRetencion)
        {
            switch (numeroRetencion)
            {
                case 1:
                    Retencion1.Atributos = atributos;
                    return true;
                case 2:
                    Retencion2.Atributos = atributos;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Numbers 1 to 3 map to slots; for example, 4 or 0 changes nothing and returns false.
        /// </summary>
        public bool SetAtributoTraslado(string atributos, int numeroTraslado)
        {
            switch (numeroTraslado)
            {
                case 1:
                    Traslado1.Atributos = atributos;
                    return true;
                case 2:
                    Traslado2.Atributos = atributos;
                    return true;
                case 3:
                    Traslado3.Atributos = atributos;
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The new element goes after Retencion2 under the caller's chosen name; an empty title
        /// throws from AgregarNodo.
        /// </summary>
        public void AgregarRetencion(string titulo, string atributos)
        {
            Retenciones.AgregarNodo(new Nodo(titulo, atributos, ""));
        }

        public void AgregarTraslado(string titulo, string atributos)
        {
            Traslados.AgregarNodo(new Nodo(titulo, atributos, ""));
        }
    }
}
