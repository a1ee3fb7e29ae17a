/*
 * Runs the application's startup checks and holds process-wide state that other windows read
 * through static fields. Application_Startup first enforces a single instance with a named mutex.
 * It then merges language and image-size resource dictionaries. Next it rejects small screens,
 * unsupported Windows versions (GetOSVersion) and unsupported boards (GetSMBIOSData plus a config
 * file). Each failed check stores a code in iStartupError and returns without throwing. After the
 * checks it parses command-line switches and, unless started in toast mode, keeps a launch counter
 * in the config file that decides whether to show a reminder toast and exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
using System.Management;
using Microsoft.Win32;
using System.Windows.Media;
using System.Windows.Threading;
using System.Net;
using msi.Toast.Client;
using System.Windows.Forms;

namespace VelvoVo
{
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// RegisterWindowMessage returns the same id for the same string in every process, so a
        /// second instance and the running one agree on this message without sharing a constant.
        /// </summary>
        public static readonly int WM_SHOWAPP = RegisterWindowMessage("WM_SHOWAPP_MSI_REGISTER");
        /// <summary>
        /// Used as the PostMessage target so the message reaches every top-level window, letting
        /// the running instance react without its window handle being known.
        /// </summary>
        public const int HWND_BROADCAST = 0xffff;

        [DllImport("kernel32", SetLastError = true)]
        private static extern ushort GetSystemDefaultLangID();

        /// <summary>
        /// Called to learn whether the call succeeds and to read wProductType; GetOSVersion takes
        /// the major and minor numbers from Environment.OSVersion instead.
        /// </summary>
        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetVersionEx
                ([In, Out] ref OSVERSIONINFOEX osVersionInfo);

        [DllImport("user32")]
        public static extern int RegisterWindowMessage(string message);

        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// Managed copy of the native version-info layout. Field order and sizes must match it,
        /// because Marshal.SizeOf of this struct is what GetOSVersion reports to the API as the
        /// buffer size.
        /// </summary>
        private struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;

            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        /// <summary>
        /// The numeric order matters: Application_Startup accepts only codes from WIN_7 to
        /// WIN_10_64 inclusive by comparing with &lt; and &gt;, so a new entry placed inside that
        /// range becomes accepted.
        /// </summary>
        public enum OperatingSystemCode
        {
            UNKNOWN = -1,
            WIN_2000 = 4,
            WIN_XP = 5,
            WIN_XP_64 = 6,
            WIN_VISTA = 7,
            WIN_VISTA_64 = 8,
            WIN_7 = 9,
            WIN_7_64 = 10,
            WIN_8 = 11,
            WIN_8_64 = 12,
            WIN_81 = 13,
            WIN_81_64 = 14,
            WIN_10 = 15,
            WIN_10_64 = 16,
        }

        /// <summary>
        /// Only VER_NT_WORKSTATION (1) is compared; the other two get 2 and 3 by implicit
        /// increment.
        /// </summary>
        private enum OperatingSystemProductType : byte
        {
            VER_NT_WORKSTATION = 1,
            VER_NT_DOMAIN_CONTROLLER,
            VER_NT_SERVER
        }

        /// <summary>
        /// Startup failure codes stored in iStartupError; MSI_ERR_NOTHING (0) means every check so
        /// far passed.
        /// </summary>
        public enum ErrorCode : uint
        {
            MSI_ERR_NOTHING = 0,
            MSI_ERR_LANG_NOT_FIND = 1,
            MSI_ERR_RESOURCE_NOT_FIND = 2,
            MSI_ERR_SCREEN_RESOLUTION_NOT_SUPPORT = 3,
            MSI_ERR_OS_NOT_SUPPORT = 4,
            MSI_ERR_API_NOT_SUPPORT = 5,
            MSI_ERR_API_NOT_COMPATIBLE = 6,
            MSI_ERR_API_NOT_FIND = 7,
            MSI_ERR_PLATFORM_NOT_SUPPORT = 8,
            MSI_ERR_UNKNOWN_OS = 9,
            MSI_ERR_NO_CONNECTIONS_AVAILABLE = 10,
        }

        /// <summary>
        /// Written by Application_Startup and GetOSVersion; each startup check that fails sets it
        /// and then returns, so a non-zero value names the first check that failed.
        /// </summary>
        public static ErrorCode iStartupError = ErrorCode.MSI_ERR_NOTHING;
        public static bool bMiniMode = false;
        public static bool bToastMode = false;
        public static bool bLiveMode = false;
        /// <summary>
        /// Set from a /LU argument; both must be non-zero for bLiveMode to be turned on.
        /// </summary>
        public static double Left, Top;
        public static bool bInstallChrome = false;
        public static int DefCount = 0;
        public static int showImage = 0;
        public static string sWorkDir = "";
        public static IniFile _IniFile = null;
        public static Installer _Installer = null;
        public static Window_Download _Window_Download = null;
        public static DVDRegister.DVDRegisterObj _DVDRegisterObj = null;
        public static List<string> listURL = new List<string>();
        public static DispatcherTimer timer_ImgChange;
        public static DispatcherTimer timer_ImgDownload;
        public static DispatcherTimer timer_DownloadChrome;
        public static WebClient _WebClient = null;
        public static WebObject _WebObject = null;
        public static msi.Toast.Client.msiToastClient _Toast = null;
        private static string sManufacturer = "", sMBModel = "", sSystemModel = "";
        /// <summary>
        /// Captured once when the type is initialized; GetResolutionAndDpi compares it with the
        /// screen width at the time of its call.
        /// </summary>
        public static int iPrimaryScreenWidth = Screen.PrimaryScreen.Bounds.Width;
        public static int iPrimaryScreenWorkingAreaHeight = Screen.PrimaryScreen.WorkingArea.Height;
        public static double dDPI = 1;
        public static double dScaling = 1;

        public static readonly Size MainWindowViewSize = new Size(980, 710);
        public static readonly Size InstallWindowViewSize = new Size(500, 180);

        /// <summary>
        /// Base folder for the language files on disk and for the toast icon path.
        /// </summary>
        public static readonly string sAppStartupPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Holds a drive such as "C:" with no trailing backslash, which is why the paths built from
        /// it add one.
        /// </summary>
        public static readonly string sSystemDrive = Environment.GetEnvironmentVariable("SystemDrive");
        public static readonly string sSystemTempPath = Path.GetTempPath();
        /// <summary>
        /// Also the name of the single-instance mutex; indexing [0] throws if the entry assembly
        /// has no AssemblyTitleAttribute.
        /// </summary>
        public static readonly string sAppTitleName = ((AssemblyTitleAttribute)Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), true)[0]).Title;
        public static readonly string sAppVersion = Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "." + Assembly.GetEntryAssembly().GetName().Version.Minor.ToString() + "." + Assembly.GetEntryAssembly().GetName().Version.Build.ToString() + "." + Assembly.GetEntryAssembly().GetName().Version.Revision.ToString().PadLeft(2, '0');

        /// <summary>
        /// Starts at 0, which is not a named code; if no branch in GetOSVersion matches, it stays 0
        /// and fails the WIN_7 lower bound.
        /// </summary>
        private static OperatingSystemCode iOsVersion = 0;
        protected static string sOsVersion = "";
        /// <summary>
        /// GetOSVersion only ever sets this to true.
        /// </summary>
        public static bool IsX64 = false;
        /// <summary>
        /// Named mutex used as the single-instance guard; keeping it in a field keeps it referenced
        /// while the application runs.
        /// </summary>
        private System.Threading.Mutex _mutex;
        /// <summary>
        /// Read once; its decimal value is the file name looked up under Resources\Langs.
        /// </summary>
        private static readonly ushort usSystemDefaultLangID = GetSystemDefaultLangID();

        /// <summary>
        /// Order matters: the language dictionary is merged before the later checks, and the toast
        /// step calls FindResource("ML_Go_Register"), which throws unless a merged dictionary
        /// defines that key.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // Succeeds only if another process already created the mutex with this title; that
                // instance is asked to show itself through the broadcast, and this process exits
                // at once.
                _mutex = System.Threading.Mutex.OpenExisting(sAppTitleName);
                PostMessage((IntPtr)HWND_BROADCAST, WM_SHOWAPP, IntPtr.Zero, IntPtr.Zero);
                Environment.Exit(0);
            }
            catch (System.Threading.WaitHandleCannotBeOpenedException)
            {
                // No existing mutex: create it with initial ownership so later launches find it.
                _mutex = new System.Threading.Mutex(true, sAppTitleName);
            }
            {
                // Lookup chain: the system language file next to the executable, then the same
                // name as a relative URI, then the fixed id 1033 on disk, then 1033 as a relative
                // URI; only when all four fail does startup stop with MSI_ERR_LANG_NOT_FIND.
                ResourceDictionary resourceDictionary = new ResourceDictionary();
                if (File.Exists(string.Format(@"{0}\Resources\Langs\{1}.xaml", sAppStartupPath, usSystemDefaultLangID)))
                {
                    resourceDictionary.Source = new Uri(string.Format(@"{0}\Resources\Langs\{1}.xaml", sAppStartupPath, usSystemDefaultLangID), UriKind.RelativeOrAbsolute);
                }
                else
                {
                    try
                    {
                        // Assigning Source loads the dictionary immediately and throws when the
                        // resource is missing, which is what moves control to the next fallback.
                        resourceDictionary.Source = new Uri(string.Format(@"Resources/Langs/{0}.xaml", usSystemDefaultLangID), UriKind.RelativeOrAbsolute);
                    }
                    catch (Exception)
                    {
                        if (File.Exists(string.Format(@"{0}\Resources\Langs\{1}.xaml", sAppStartupPath, 1033)))
                        {
                            resourceDictionary.Source = new Uri(string.Format(@"{0}\Resources\Langs\{1}.xaml", sAppStartupPath, 1033), UriKind.RelativeOrAbsolute);
                        }
                        else
                        {
                            try
                            {
                                resourceDictionary.Source = new Uri(@"Resources/Langs/1033.xaml", UriKind.RelativeOrAbsolute);
                            }
                            catch (Exception)
                            {
                                iStartupError = ErrorCode.MSI_ERR_LANG_NOT_FIND;
                                return;
                            }
                        }
                    }
                }
                if (resourceDictionary.Source != null)
                {
                    this.Resources.MergedDictionaries.Add(resourceDictionary);
                }
            }

            {
                ResourceDictionary resourceDictionary_ImgSize = new ResourceDictionary();
                try
                {
                    // Widths up to 1920 use the 1080p sizes; a 2560-pixel primary screen, for
                    // example, takes the 2160p dictionary.
                    if (iPrimaryScreenWidth <= 1920)
                    {
                        resourceDictionary_ImgSize.Source = new Uri(@"Resources/Image/1080p.xaml", UriKind.RelativeOrAbsolute);
                    }
                    else
                    {
                        resourceDictionary_ImgSize.Source = new Uri(@"Resources/Image/2160p.xaml", UriKind.RelativeOrAbsolute);
                    }
                }
                catch (Exception)
                {
                    // Either image dictionary failing to load stops startup.
                    iStartupError = ErrorCode.MSI_ERR_RESOURCE_NOT_FIND;
                    return;
                }
                if (resourceDictionary_ImgSize.Source != null)
                {
                    this.Resources.MergedDictionaries.Add(resourceDictionary_ImgSize);
                }
            }

            /* No Language Resource, Charge system default language */
            {
                // The same lookup as above. A total failure here is ignored rather than ending
                // startup.
                ResourceDictionary resourceDictionary_Language = new ResourceDictionary();
                if (File.Exists(string.Format(@"{0}\Resources\Langs\{1}.xaml", sAppStartupPath, usSystemDefaultLangID)))
                {
                    resourceDictionary_Language.Source = new Uri(string.Format(@"{0}\Resources\Langs\{1}.xaml", sAppStartupPath, usSystemDefaultLangID), UriKind.RelativeOrAbsolute);
                }
                else
                {
                    try
                    {
                        resourceDictionary_Language.Source = new Uri(string.Format(@"Resources/Langs/{0}.xaml", usSystemDefaultLangID), UriKind.RelativeOrAbsolute);
                    }
                    catch (Exception)
                    {
                        if (File.Exists(string.Format(@"{0}\Resources\Langs\{1}.xaml", sAppStartupPath, 1033)))
                        {
                            resourceDictionary_Language.Source = new Uri(string.Format(@"{0}\Resources\Langs\{1}.xaml", sAppStartupPath, 1033), UriKind.RelativeOrAbsolute);
                        }
                        else
                        {
                            try
                            {
                                resourceDictionary_Language.Source = new Uri(@"Resources/Langs/1033.xaml", UriKind.RelativeOrAbsolute);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                if (resourceDictionary_Language.Source != null)
                {
                    this.Resources.MergedDictionaries.Add(resourceDictionary_Language);
                }
            }

            // Checked after the dictionaries are merged; a primary screen narrower than 768
            // pixels, for example 640, stops startup.
            if (iPrimaryScreenWidth < 768)
            {
                iStartupError = ErrorCode.MSI_ERR_SCREEN_RESOLUTION_NOT_SUPPORT;
                return;
            }

            // GetOSVersion sets MSI_ERR_UNKNOWN_OS when the native call fails; that is the only
            // error it can set.
            GetOSVersion();
            if (iStartupError != ErrorCode.MSI_ERR_NOTHING)
            {
                return;
            }

            // Accepts codes 9 through 16. Windows XP (5) is rejected, and so is a value left at 0
            // when GetOSVersion matched nothing, such as a server product type.
            if (iOsVersion < OperatingSystemCode.WIN_7 || iOsVersion > OperatingSystemCode.WIN_10_64)
            {
                iStartupError = ErrorCode.MSI_ERR_OS_NOT_SUPPORT;
                return;
            }

            // Must run before the manufacturer test below, since it fills sManufacturer and
            // sSystemModel.
            GetSMBIOSData();
            bool bSupported = false;
            // Opens the config file under the system drive; the same object later stores the
            // launch counter.
            _IniFile = new IniFile(sSystemDrive + @"\MSI\VelvoVo\VelvoVo.cfg");
            // Board makers are sorted three ways: a case-insensitive exact match of this literal
            // is supported; a name containing "MICRO" depends on the config flag and the system
            // model; any other name leaves bSupported false and fails with
            // MSI_ERR_PLATFORM_NOT_SUPPORT.
            if (sManufacturer.Equals("MSI", StringComparison.InvariantCultureIgnoreCase))
            {
                bSupported = true;
            }
            else if (sManufacturer.IndexOf("MICRO", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                // A value of exactly "1" makes the board supported regardless of the model test
                // below.
                string sType8F = _IniFile.IniReadValue("Motherboard", "Type8F");
                if (sType8F.Equals("1"))
                {
                    bSupported = true;
                }
                // Exclude pattern 'Ms-6xxx' or 'Ms-7xxx'; sSystemModel holds what follows "MS-"
                else if (sSystemModel.StartsWith("6", StringComparison.InvariantCultureIgnoreCase) ||
                    sSystemModel.StartsWith("7", StringComparison.InvariantCultureIgnoreCase))
                {
                    bSupported = false;
                }
                else
                {
                    // Also reached when the system model had no "MS-" marker, since GetSMBIOSData
                    // then leaves sSystemModel empty and neither StartsWith matches.
                    bSupported = true;
                }
            }

            if (bSupported == false)
            {
                iStartupError = ErrorCode.MSI_ERR_PLATFORM_NOT_SUPPORT;
                return;
            }

            // Switches are matched case-sensitively; the first two must be the whole argument,
            // while any argument containing "/LU" is treated as live-mode coordinates.
            for (int i = 0; i != e.Args.Length; i++)
            {
                if (e.Args[i] == "/mini")
                {
                    bMiniMode = true;
                }
                else if (e.Args[i] == "/Status=UserActivate")
                {
                    bToastMode = true;
                }
                else if (e.Args[i].IndexOf("/LU") >= 0)
                {
                    string[] paraLiveSize = e.Args[i].Split('_');
                    if (paraLiveSize.Count() != 3)
                    {
                        // Any /LU argument ends argument parsing, whether or not it was well
                        // formed, so switches after it are not read.
                        break;
                    }
                    Left = Convert.ToDouble(paraLiveSize[1]);
                    Top = Convert.ToDouble(paraLiveSize[2]);
                    // A zero coordinate, e.g. "/LU_0_80", leaves bLiveMode false even though Left
                    // and Top were already assigned.
                    if (Left == 0 || Top == 0)
                    {
                        break;
                    }
                    bLiveMode = true;
                    break;
                }
            }

            // Toast mode skips the reminder logic entirely; otherwise ReminderCount in the config
            // acts as a launch counter made of repeated '1' characters.
            if (bToastMode == false)
            {
                _Toast = new msiToastClient("80B995A4-3A86-4690-98A6-563F1A788835", sAppStartupPath + "\\DVDSetup.ico", sSystemDrive + "\\MSI\\VelvoVo");
                _Toast.ActivatedEvent += _Toast_ActivatedEvent;

                string sReminderCount = _IniFile.IniReadValue("Boot", "ReminderCount");
                // Trace without the registry flag: an empty count becomes "1" and startup
                // continues with a toast; each later launch appends a '1' and exits until the
                // tenth '1' is written; the next launch sees ten ones, resets to "1" and
                // continues. So after the first run, one launch in ten gets past this point.
                if (sReminderCount == "" || sReminderCount == "1111111111")
                {
                    // Registry.GetValue returns null when the key is missing, which
                    // Convert.ToString turns into "", so a missing key takes the else branch.
                    string sLiveUpdateInst = Convert.ToString(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\MSI\VelvoVo", "LiveUpdateInst", ""));
                    if (sLiveUpdateInst == "1")  // LiveUpdate.exe began launch first then launch VelvoVo.exe.
                    {
                        if (bLiveMode)  // 檢查VelvoVo是否由LiveUpdate啟動
                        {
                            // Live-mode launches reset the counter and return without a toast.
                            sReminderCount = "1";
                            _IniFile.IniWriteValue("Boot", "ReminderCount", sReminderCount);
                            return;
                        }
                        else
                        {
                            // Not started in live mode: the toast is shown and the process ends
                            // without changing the counter.
                            _Toast.Show(sAppStartupPath + "\\DVDSetup.ico", FindResource("ML_Go_Register").ToString());
                            Environment.Exit(0);
                        }
                        return;
                    }
                    else  // VelvoVo.exe begins to launch first.
                    {
                        // The only branch that shows the toast and then lets startup finish
                        // normally.
                        sReminderCount = "1";
                        _IniFile.IniWriteValue("Boot", "ReminderCount", sReminderCount);
                        _Toast.Show(sAppStartupPath + "\\DVDSetup.ico", FindResource("ML_Go_Register").ToString());
                    }
                }
                else
                {
                    // For example "111" becomes "1111"; the toast is shown and this launch exits.
                    sReminderCount = sReminderCount + "1";
                    _IniFile.IniWriteValue("Boot", "ReminderCount", sReminderCount);
                    _Toast.Show(sAppStartupPath + "\\DVDSetup.ico", FindResource("ML_Go_Register").ToString());
                    System.Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Handler for the toast client's activation. Only results containing Status=UserActivate,
        /// in any letter case, switch on bToastMode, matching the /Status=UserActivate switch.
        /// </summary>
        private void _Toast_ActivatedEvent(object sender, msiToastClient.ResultEventArgs e)
        {
            if (e.result.IndexOf("Status=UserActivate", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                bToastMode = true;
            }
        }

        /// <summary>
        /// Combines three sources: Environment.OSVersion gives the major and minor numbers,
        /// GetVersionEx gives the product type, and Environment.Is64BitOperatingSystem picks the
        /// 64-bit variant. On 6.x and 10.0 only workstation product types map to a code; server
        /// types leave iOsVersion and sOsVersion untouched.
        /// </summary>
        private void GetOSVersion()
        {
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            OperatingSystem os = Environment.OSVersion;

            // The API reads this size to know which structure layout it was given, so it must be
            // set before the call.
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            if (GetVersionEx(ref osVersionInfo) == false)
            {
                iStartupError = ErrorCode.MSI_ERR_UNKNOWN_OS;
                sOsVersion = "Unknown";
                return;
            }

            // Windows XP
            if (os.Version.Major == 5)
            {
                // Windows 2000
                if (os.Version.Minor == 0)
                {
                    iOsVersion = OperatingSystemCode.WIN_2000;
                    sOsVersion = "Windows 2000";
                }

                // Windows XP
                if (os.Version.Minor == 1)
                {
                    iOsVersion = OperatingSystemCode.WIN_XP;
                    sOsVersion = "Windows XP";
                }

                // Windows XP 64-bit or Windows Server 2003
                if (os.Version.Minor == 2 && osVersionInfo.wProductType == (byte)OperatingSystemProductType.VER_NT_WORKSTATION)
                {
                    iOsVersion = OperatingSystemCode.WIN_XP_64;
                    sOsVersion = "Windows XP 64-bit";
                    IsX64 = true;
                }
            }
            if (os.Version.Major == 6)
            {
                // Windows Vista
                if (os.Version.Minor == 0 && osVersionInfo.wProductType == (byte)OperatingSystemProductType.VER_NT_WORKSTATION)
                {
                    // Reports the operating system's bitness, not this process's, so a 32-bit
                    // build on 64-bit Windows still gets the _64 code.
                    if (Environment.Is64BitOperatingSystem == true)
                    {
                        iOsVersion = OperatingSystemCode.WIN_VISTA_64;
                        sOsVersion = "Windows Vista 64-bit";
                        IsX64 = true;
                    }
                    else
                    {
                        iOsVersion = OperatingSystemCode.WIN_VISTA;
                        sOsVersion = "Windows Vista";
                    }
                }

                // Windows 7
                if (os.Version.Minor == 1 && osVersionInfo.wProductType == (byte)OperatingSystemProductType.VER_NT_WORKSTATION)
                {
                    if (Environment.Is64BitOperatingSystem == true)
                    {
                        iOsVersion = OperatingSystemCode.WIN_7_64;
                        sOsVersion = "Windows 7 64-bit";
                        IsX64 = true;
                    }
                    else
                    {
                        iOsVersion = OperatingSystemCode.WIN_7;
                        sOsVersion = "Windows 7";
                    }
                }

                // Windows 8
                if (os.Version.Minor == 2 && osVersionInfo.wProductType == (byte)OperatingSystemProductType.VER_NT_WORKSTATION)
                {
                    if (Environment.Is64BitOperatingSystem == true)
                    {
                        iOsVersion = OperatingSystemCode.WIN_8_64;
                        sOsVersion = "Windows 8 64-bit";
                        IsX64 = true;
                    }
                    else
                    {
                        iOsVersion = OperatingSystemCode.WIN_8;
                        sOsVersion = "Windows 8";
                    }
                }

                // Windows 8.1
                if (os.Version.Minor == 3 && osVersionInfo.wProductType == (byte)OperatingSystemProductType.VER_NT_WORKSTATION)
                {
                    if (Environment.Is64BitOperatingSystem == true)
                    {
                        iOsVersion = OperatingSystemCode.WIN_81_64;
                        sOsVersion = "Windows 8.1 64-bit";
                        IsX64 = true;
                    }
                    else
                    {
                        iOsVersion = OperatingSystemCode.WIN_81;
                        sOsVersion = "Windows 8.1";
                    }
                }
            }
            if (os.Version.Major == 10)
            {
                // Windows 10
                if (os.Version.Minor == 0 && osVersionInfo.wProductType == (byte)OperatingSystemProductType.VER_NT_WORKSTATION)
                {
                    if (Environment.Is64BitOperatingSystem == true)
                    {
                        iOsVersion = OperatingSystemCode.WIN_10_64;
                        sOsVersion = "Windows 10 64-bit";
                        IsX64 = true;
                    }
                    else
                    {
                        iOsVersion = OperatingSystemCode.WIN_10;
                        sOsVersion = "Windows 10";
                    }
                }
            }
        }

        /// <summary>
        /// Fills sMBModel and sManufacturer from Win32_BaseBoard and sSystemModel from
        /// Win32_ComputerSystem. If a query returns several rows, later rows overwrite earlier
        /// ones.
        /// </summary>
        private void GetSMBIOSData()
        {
            WqlObjectQuery wmiQuery = new WqlObjectQuery("SELECT Manufacturer,Product,Version FROM Win32_BaseBoard");
            ManagementObjectSearcher wmiSearcher = new ManagementObjectSearcher(wmiQuery);
            foreach (ManagementObject wmiMo in wmiSearcher.Get())
            {
                string sProduct = (string)wmiMo.Properties["Product"].Value;
                // Exactly four characters after "MS-" are kept; fewer than four remaining makes
                // Substring throw.
                if (sProduct.IndexOf("MS-", StringComparison.InvariantCulture) >= 0)
                {
                    // Get model name code
                    sProduct = sProduct.Substring(sProduct.IndexOf("MS-", StringComparison.InvariantCultureIgnoreCase) + 3, 4);
                    sProduct += "_" + (string)wmiMo.Properties["Version"].Value;
                    sMBModel = sProduct;  // E.g. 1732_1.0
                }
                sManufacturer = (string)wmiMo.Properties["Manufacturer"].Value;
            }

            {
                WqlObjectQuery wmiQuerySystem = new WqlObjectQuery("SELECT Model FROM Win32_ComputerSystem");
                ManagementObjectSearcher wmiSearcherSystem = new ManagementObjectSearcher(wmiQuerySystem);
                foreach (ManagementObject wmiMo in wmiSearcherSystem.Get())
                {
                    string sModel = (string)wmiMo.Properties["Model"].Value;
                    // Everything after "MS-" is kept. A model without the marker leaves
                    // sSystemModel empty.
                    if (sModel.IndexOf("MS-", StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        sSystemModel = sModel.Substring(sModel.IndexOf("MS-", StringComparison.InvariantCultureIgnoreCase) + 3);
                    }
                }
            }
        }

        /// <summary>
        /// Get screen resolution and dpi
        /// </summary>
        /// <param name="visual"></param>
        /// <returns></returns>
        public static void GetResolutionAndDpi(Visual visual)
        {
            // Precondition: the visual must already be attached to a presentation source, for
            // example a shown window; otherwise FromVisual returns null and the next line throws.
            PresentationSource source = PresentationSource.FromVisual(visual);
            // M11 is the horizontal device scale, e.g. 1.25 at 120 DPI.
            dDPI = source.CompositionTarget.TransformToDevice.M11;
            if (Screen.PrimaryScreen.Bounds.Width <= 1920)
            {
                // Ratio of the width cached at startup to the current width, halved: 1920 then and
                // now gives 0.5, while 1920 at startup and 1280 now gives 1.5 × 0.5 = 0.75.
                // Screens wider than 1920 use a fixed 0.5.
                dScaling = (iPrimaryScreenWidth / (double)Screen.PrimaryScreen.Bounds.Width) * 1920.0 / 3840.0;
            }
            else
            {
                dScaling = 0.5;
            }
        }
    }
}
