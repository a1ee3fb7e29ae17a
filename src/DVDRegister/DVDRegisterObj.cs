/*
 * Wraps a native registration library in a managed class. Each property getter calls into the
 * library on every read, and each method forwards one call. The constructor runs the library's
 * initialization, so every instance triggers it once. String properties cache the last non-empty
 * value the library returned and fall back to it, or to "", when a later call returns empty.
 * Property setters are empty, so callers can only read.
 */
using System;
using System.Runtime.InteropServices;

namespace DVDRegister
{
    public class DVDRegisterObj //類別名稱請勿雷同！而且不要與namespace相同！
    {
        /// <summary>
        /// Numeric values must match the codes the native check writes, since IsShowWindow compares
        /// the raw uint against them.
        /// </summary>
        public enum ShowType : uint
        {
            Hide = 0,
            Show = 1,
            Wait = 2
        }

        /// <summary>
        /// Every import names DVDRegisterLib.dll; the library is loaded at the first call, so a
        /// missing file surfaces as DllNotFoundException there rather than at construction time.
        /// </summary>
        [DllImport("DVDRegisterLib.dll", EntryPoint = "DVDRegInitialization",
            SetLastError = true, CharSet = CharSet.Auto)]
        private static extern void DVDRegInitialization();

        [DllImport("DVDRegisterLib.dll", EntryPoint = "DVDRegClearRemainderCounter",
            SetLastError = true, CharSet = CharSet.Auto)]
        private static extern void DVDRegClearRemainderCounter();

        [DllImport("DVDRegisterLib.dll", EntryPoint = "DVDRegDefaultRemainderCounter",
            SetLastError = true, CharSet = CharSet.Auto)]
        private static extern void DVDRegDefaultRemainderCounter();

        /// <summary>
        /// The string comes back as a BSTR that the marshaler converts to a managed string and
        /// frees.
        /// </summary>
        [DllImport("DVDRegisterLib.dll", SetLastError = true,
            EntryPoint = "DVDRegGetMBSN")]
        private static extern void DVDRegGetMBSN(
            [MarshalAs(UnmanagedType.BStr)]out string str);

        [DllImport("DVDRegisterLib.dll", SetLastError = true,
            EntryPoint = "DVDRegGetNowPath")]
        private static extern void DVDRegGetNowPath(
            [MarshalAs(UnmanagedType.BStr)]out string str);

        [DllImport("DVDRegisterLib.dll", SetLastError = true,
            EntryPoint = "DVDRegCheckShowWindow",
            CharSet = CharSet.Auto)]
        private static extern void DVDRegCheckShowWindow(ref uint uShowWindowType);

        /// <summary>
        /// I1 marshals a one-byte native bool; without it the default four-byte BOOL mapping would
        /// be used.
        /// </summary>
        [DllImport("DVDRegisterLib.dll", SetLastError = true,
            EntryPoint = "DVDRegCheckNetwork",
            CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool DVDRegCheckNetwork();

        [DllImport("DVDRegisterLib.dll", SetLastError = true,
            EntryPoint = "DVDRegCheckGoogleChrome",
            CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool DVDRegCheckGoogleChrome();

        [DllImport("DVDRegisterLib.dll", SetLastError = true,
            EntryPoint = "DVDRegInstallGoogleChrome",
            CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool DVDRegInstallGoogleChrome();

        [DllImport("DVDRegisterLib.dll", SetLastError = true,
            EntryPoint = "DVDRegExecuteGoogleChrome",
            CharSet = CharSet.Auto)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool DVDRegExecuteGoogleChrome();


        [DllImport("DVDRegisterLib.dll", SetLastError = true,
            EntryPoint = "DVDRegUninstallDVDRegister",
            CharSet = CharSet.Auto)]
        private static extern void DVDRegUninstallDVDRegister();

        /// <summary>
        /// Backing values for the getters; each getter refreshes its field on every read.
        /// </summary>
        protected string _SerialNumber = "";
        private DVDRegisterObj.ShowType _IsShowWindow;
        private bool _IsNetwork;
        private bool _IsGoogleChrome;

        protected string _NowPath = "";

        /* 建構值設定 */

        public DVDRegisterObj()
        {
            DVDRegInitialization();  // 直接叫用 C API
        }

        public string SerialNumber
        {
            get
            {
                // If the library hands back an empty string, the previous serial is returned
                // instead, which is "" on the first call.
                string str = "";
                DVDRegGetMBSN(out str);
                if (str != string.Empty)
                {
                    _SerialNumber = str;
                }
                return _SerialNumber;
            }
            private set
            {
            }
        }

        public string NowPath
        {
            get
            {
                string str = "";
                DVDRegGetNowPath(out str);
                if (str != string.Empty)
                {
                    _NowPath = str;
                }
                return _NowPath;
            }
            private set
            {
            }
        }

        public ShowType IsShowWindow
        {
            get
            {
                UInt32 uiShowWindowType = 0;
                DVDRegCheckShowWindow(ref uiShowWindowType);
                // Only exact codes 1 and 2 are kept; any other value, such as 3, is treated as
                // Hide.
                if (uiShowWindowType == (uint)ShowType.Show)
                {
                    _IsShowWindow = ShowType.Show;  // Network is available.
                }
                else if (uiShowWindowType == (uint)ShowType.Wait)
                {
                    _IsShowWindow = ShowType.Wait;  // Website is unknown instant.
                }
                else
                {
                    _IsShowWindow = ShowType.Hide;  // No network.
                }
                return _IsShowWindow;
            }
            private set
            {
            }
        }

        public bool IsNetwork
        {
            get
            {
                // No caching between reads: each access is a fresh native check.
                _IsNetwork = DVDRegCheckNetwork();
                return _IsNetwork;
            }
            private set
            {
            }
        }

        public bool IsGoogleChrome
        {
            get
            {
                _IsGoogleChrome = DVDRegCheckGoogleChrome();
                return _IsGoogleChrome;
            }
            private set
            {
            }
        }

        public void ClearRemainderCounter()
        {
            DVDRegClearRemainderCounter();  // 直接叫用 C API
        }

        public void DefaultRemainderCounter()
        {
            DVDRegDefaultRemainderCounter();  // 直接叫用 C API
        }

        public bool InstallGoogleChrome()
        {
            return DVDRegInstallGoogleChrome();  // 直接叫用 C API
        }

        public bool ExecuteGoogleChrome()
        {
            return DVDRegExecuteGoogleChrome();  // 直接叫用 C API
        }

        public void UninstallDVDRegister()
        {
            DVDRegUninstallDVDRegister();
        }
    }
}
