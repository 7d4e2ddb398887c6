/*
 * Declares the COM IOleCommandTarget interface by its interface ID, together with the OLECMD
 * and OLECMDTEXT records it uses. Through these, code can ask a browser's document whether commands are available
 * and then execute them.
 */
using System;
using System.Runtime.InteropServices;

namespace Welneza
{
    [StructLayout(LayoutKind.Sequential)]
    public struct OLECMD
    {
        public uint cmdID;
        public uint cmdf;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct OLECMDTEXT
    {
        public uint cmdtextf;
        public uint cwActual;
        public uint cwBuf;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 100)]
        public string rgwz;
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("B722BCCB-4E68-101B-A2BC-00AA00404770")]
    public interface IOleCommandTarget
    {
        /// <summary>
        /// The methods must stay in this order to match the COM vtable. QueryStatus fills in cmdf
        /// for each of the cCmds entries in prgCmds.
        /// </summary>
        void QueryStatus(ref Guid pguidCmdGroup, uint cCmds, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] OLECMD[] prgCmds, ref OLECMDTEXT CmdText);
        void Exec(ref Guid pguidCmdGroup, uint nCmdId, uint nCmdExecOpt, ref object pvaIn, ref object pvaOut);
    }
}
