/*
 * Closed set of join kinds: the private constructor limits instances to the four static fields,
 * and ToString gives the keyword text, which is empty for NONE.
 */
namespace Utilidades
{
    public sealed class TipoJoin
    {
        private readonly string nombre;
        private readonly int valor;

        /// <summary>
        /// Each field is one shared instance, so instances can be compared by reference.
        /// </summary>
        public static readonly TipoJoin INNER = new TipoJoin(1, "INNER");
        public static readonly TipoJoin LEFT = new TipoJoin(2, "LEFT");
        public static readonly TipoJoin RIGHT = new TipoJoin(3, "RIGHT");
        public static readonly TipoJoin NONE = new TipoJoin(4, string.Empty);

        private TipoJoin(int valor,string nombre)
        {
            this.valor = valor;
            this.nombre = nombre;
        }

        public override string ToString()
        {
            return nombre;
        }
    }
}
