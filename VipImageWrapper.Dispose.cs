/*
 * Frees the native image only on the explicit disposing path. The field is nulled after delete, so
 * a second Dispose finds null and does nothing (ImageTests calls it twice).
 */
using System.Runtime.InteropServices;
namespace VipCliLib
{
    public partial class VipImageWrapper
    {
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool _Disposing)
        {
            // With a false flag the native block is left as it is.
            if (_Disposing)
            {
                VipImage* ptr = vipImage;
                if (ptr != null)
                {
                    // Destruct before delete, the reverse of the constructor.
                    Module1.VipImage_destruct(ptr);
                    Module1.delete((void*) ptr);
                    vipImage = null;
                }
            }
        }
    }
}
