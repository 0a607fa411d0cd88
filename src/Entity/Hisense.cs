/*
 * Declares P/Invoke bindings to functions exported by the native Cashdrawer.dll. Each one takes an
 * integer type argument, except the port-closing call. The library is loaded on the first call, so
 * a missing DLL or entry point throws only at that call.
 */
using System.Runtime.InteropServices;

namespace Hisense
{
    public class SektorCashdrawer
    {
        /// <summary>
        /// Program calls this before HSOpenCashDrawer, passing the same type value.
        /// </summary>
        [DllImport("Cashdrawer.dll", EntryPoint = "HSInitCashDrawer")] 
        public static extern void HSInitCashDrawer(int iType);

        [DllImport("Cashdrawer.dll", EntryPoint = "HSOpenCashDrawer")]
        public static extern void HSOpenCashDrawer(int iType);

        [DllImport("Cashdrawer.dll", EntryPoint = "HSCheckCashDrawer")]
        public static extern bool HSCheckCashDrawer(int iType);

        [DllImport("Cashdrawer.dll", EntryPoint = "HSClosePortService")]
        public static extern void HSClosePortService();

        [DllImport("Cashdrawer.dll", EntryPoint = "HSOpenCashDrawerF")]
        public static extern void HSOpenCashDrawerF(int iType);

        [DllImport("Cashdrawer.dll", EntryPoint = "HSCheckCashDrawerF")]
        public static extern bool HSCheckCashDrawerF(int iType);

        [DllImport("Cashdrawer.dll", EntryPoint = "HSOpenCashDrawerS")]
        public static extern void HSOpenCashDrawerS(int iType);

        [DllImport("Cashdrawer.dll", EntryPoint = "HSCheckCashDrawerS")]
        public static extern bool HSCheckCashDrawerS(int iType);
    }
}
