/*
 * Wraps the native WinSNMP library so that a managed delegate can receive SNMP notifications.
 * RegisterSnmpTrapCallBack starts the library, opens a session bound to the caller's delegate and
 * registers that session. Close, Dispose or the finalizer later closes the session and then cleans
 * up the library. The single session handle is the shared state: it is zero before registration
 * and after closing. Every native failure is turned into an ApplicationException whose text comes
 * from that session's last error code.
 */
namespace Velsavex.Net.Snmp
{
    using System;
    using System.Runtime.InteropServices;
    using Velsavex.Snmp;
    using System.Windows.Forms;

    public class WinSNMP
    {

        #region Constants

        /// <summary>
        /// Values passed to SnmpRegister as the registration state; ON enables the registration.
        /// </summary>
        private const uint SNMPAPI_OFF = 0;
        private const uint SNMPAPI_ON = 1;

        /// <summary>
        /// Status values returned by the native calls; CheckErrorCode treats anything other than
        /// SUCCESS as a failure.
        /// </summary>
        private const uint SNMPAPI_FAILURE = 0;
        private const uint SNMPAPI_SUCCESS = 1;

        #endregion

        #region All needed 'dangerous' WinSNMP externals

        /// <summary>
        /// Each out parameter receives a value the library reports at startup (versions, level and
        /// modes); the caller only checks the returned status and discards them.
        /// </summary>
        [DllImport("WSNMP32.DLL")]
        private static extern IntPtr SnmpStartup(
 
            out uint nMajorVersion,
            out uint nMinorVersion,
            out uint nLevel,
            out uint nTranslateMode,
            out uint nRetransmitMode);

        /// <summary>
        /// With a zero window handle and message, notifications are delivered through fCallback
        /// instead of as window messages; a zero return means creation failed.
        /// </summary>
        [DllImport("WSNMP32.DLL")]

        private static extern IntPtr SnmpCreateSession(
            IntPtr hWnd,
            uint wMsg,
            SnmpTrapCallBackDelegate fCallback,
            IntPtr lpClientData
            );

        [DllImport("Wsnmp32.DLL")]

        private static extern uint SnmpRegister(
               IntPtr session,
               IntPtr srcEntity,
               IntPtr dstEntity,
               IntPtr context,
               IntPtr notification,
               uint state);

        [DllImport("WSNMP32.DLL")]

        private static extern IntPtr SnmpStrToEntity(
            IntPtr session,
            string str
            );

        /// <summary>
        /// Mirrors the native octet string as a byte count followed by a pointer to the bytes, laid
        /// out in order with 4-byte packing.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct SmiOCTETS
        {
            public uint len;
            public IntPtr ptr;
        }

        [DllImport("WSNMP32.DLL")]

        private static extern IntPtr SnmpStrToContext(
            IntPtr session,
            ref SmiOCTETS str);

        [DllImport("WSNMP32.DLL")]

        private static extern uint SnmpGetLastError(IntPtr session);

        [DllImport("WSNMP32.DLL")]

        private static extern uint SnmpClose(IntPtr session);

        [DllImport("WSNMP32.DLL")]

        private static extern uint SnmpCleanup();

        #endregion

        #region Private variables

        /// <summary>
        /// Zero means no open session; Close returns early on zero, and the error lookups pass this
        /// handle as it stands.
        /// </summary>
        private IntPtr session = IntPtr.Zero;

        /// <summary>
        /// Set by the first Dispose so that later calls skip the close.
        /// </summary>
        private bool disposed = false;

        #endregion

        #region Public variables and types

        // callback delegate type
        public delegate IntPtr SnmpTrapCallBackDelegate(
            IntPtr hSession,
            IntPtr hWnd,
            uint wMsg,
            uint wParam,
            uint lParam,
            uint lpClientData);
        #endregion

        #region Constructor and Destructor ..

        public WinSNMP()
        {
            session = IntPtr.Zero;
        }

        #endregion 

        #region IDisposable members

        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer has nothing left to release, so it is
            // suppressed.
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called 
            if (!this.disposed)
            {
                // Dispose and the finalizer both reach Close, since the session and startup are
                // unmanaged; Close does nothing once the session is closed or when none was opened.
                Close();
                session = IntPtr.Zero;
            }
            this.disposed = true;
        }
        #endregion

        #region Destructor ..

        ~WinSNMP()
        {
            // Passes false, but Dispose(bool) does the same work either way because everything it
            // releases is unmanaged.
            Dispose(false);
        }

        #endregion 

        #region Structure

        #endregion

        #region Internal core functions

        private void WinSnmpClose()
        {
            // Must run while the handle is still valid; Close clears the field only after this
            // call returns or throws.
            uint result = SnmpClose(session);
 
            CheckErrorCode(result);
        }

        private void WinSnmpCleanup()
        {
            uint result = SnmpCleanup();
 
            CheckErrorCode(result);
        }

        /// <summary>
        /// Only an exact SUCCESS passes, so both FAILURE and any other value throw.
        /// </summary>
        private void CheckErrorCode(uint result)
        {
            if (result != SNMPAPI_SUCCESS)
            {
                throw new ApplicationException(GetLastErrorString());
            }
        }

        private string GetLastErrorString()
        {
            // Reads the error for the current session. When the field is zero, as during cleanup
            // or after a failed session creation, the error is requested with a zero handle.
            return GetErrorMessage(SnmpGetLastError(session));
        }

        #endregion 

        #region Private core functions

        #endregion 

        #region Msg functions ..

        /// <summary>
        /// Codes without a case, such as 0 or 1, return null, which is then passed on as the
        /// exception message.
        /// </summary>
        private string GetErrorMessage(uint code)
        {
            string msg = null;

            switch (code)
            {

	    case 2: msg = "Error allocating memory"; break;
	    case 3: msg = "Invalid context parameter"; break;
	    case 4: msg = "Unknown context parameter"; break;
	    case 5: msg = "Invalid entity parameter"; break;
	    case 6: msg = "Unknown entity parameter"; break;
	    case 7: msg = "Invalid VBL index parameter"; break;
	    case 8: msg = "No operation performed"; break;
	    case 9: msg = "Invalid OID parameter"; break;
	    case 10: msg = "Invalid/unsupported operation"; break;
	    case 11: msg = "Insufficient output buf len"; break;
	    case 12: msg = "Invalid PDU parameter"; break;
	    case 13: msg = "Invalid session parameter"; break;
	    case 14: msg = "Invalid syntax in smiVALUE"; break;
	    case 15: msg = "Invalid VBL parameter"; break;
	    case 16: msg = "Invalid mode parameter"; break;
	    case 17: msg = "Invalid size/length parameter"; break;
	    case 18: msg = "SnmpStartup failed/not called"; break;
	    case 19: msg = "Invalid SNMP message format"; break;
	    case 20: msg = "Invalid Window handle"; break;
	    case 99: msg = "For internal/undefined errors"; break;
	    case 100: msg = "TL not initialized"; break;
	    case 101: msg = "TL does not support protocol"; break;
	    case 102: msg = "Network subsystem has failed"; break;
	    case 103: msg = "TL resource error"; break;
	    case 104: msg = "Destination unreachable"; break;
	    case 105: msg = "Source endpoint invalid"; break;
	    case 106: msg = "Input parameter invalid"; break;
	    case 107: msg = "Source endpoint in use"; break;
	    case 108: msg = "No response before timeout"; break;
	    case 109: msg = "PDU too big for send/receive"; break;
	    case 199: msg = "Undefined TL error"; break;
            }

            return msg;

        }


        #endregion 

        #region Public function

        public void RegisterSnmpTrapCallBack(SnmpTrapCallBackDelegate trapCallBack)
        {
            uint nMajorVersion, nMinorVersion, nLevel, nTranslateMode, nRetransmitMode;
            // Startup must succeed before any session can be created. The pointer-sized status is
            // narrowed to uint for the check, so a value of 1 means success.
            IntPtr startupReturn = SnmpStartup(out nMajorVersion, out nMinorVersion, out nLevel,
                out nTranslateMode, out nRetransmitMode);
            CheckErrorCode((uint)startupReturn.ToInt64());

            // The delegate is handed to native code, which calls it for each incoming notification
            // on this session.
            session = SnmpCreateSession(IntPtr.Zero, 0, trapCallBack, IntPtr.Zero);
            if (session == IntPtr.Zero)
            {
                // A zero handle means creation failed; passing FAILURE forces CheckErrorCode to
                // throw with the library's last error text.
                CheckErrorCode(SNMPAPI_FAILURE);
            }
 
            // Zero source, destination, context and notification with state ON register this
            // session for notifications without limiting them to any one entity, context or
            // notification type.
            uint regReturn = SnmpRegister(session, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, SNMPAPI_ON);
            CheckErrorCode(regReturn);
        }

        public void Close()
        {

            // The session is closed before SnmpCleanup, because cleanup ends the startup that the
            // session depends on. Only an open session is closed, once, and cleanup runs even when
            // the close fails.
            if (session == IntPtr.Zero)
            {
                return;
            }
            try
            {
                WinSnmpClose();
            }
            finally
            {
                // Cleared before cleanup so that a second Close, or a later Dispose, returns at
                // the zero check above instead of closing again. If both native calls throw, the
                // cleanup exception replaces the close exception.
                session = IntPtr.Zero;
                WinSnmpCleanup();
            }

        }

        #endregion
    }
}
