using System.Windows;

namespace VelviNex.UI
{
    /// <summary>
    /// A sentinel compared by reference; the private constructor makes None the only instance.
    /// </summary>
    public sealed class WindowOwner 
    {
        private WindowOwner() { }

        /// <summary>
        /// Specifies that a new view has no owner window. A window without an owner will not be <i>modal</i> and will not close when its owner closes.
        /// </summary>
        public static readonly WindowOwner None = new();
    }
}
