/*
 * Runs the reminder window. On a clean startup it loads the default bitmaps into App.listURL and
 * cycles them every five seconds. It also starts a one-shot timer that downloads unexpired
 * promotion banners into the slideshow, and reports serial numbers not yet listed under LightUp in
 * the config. In live mode the window shows at once. Otherwise the constructor polls IsShowWindow
 * until it gives Show or Hide, and toast mode goes straight to showing. Apply launches the
 * browser, downloads and installs it, or uninstalls the register. Most state is shared through
 * static App fields.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.IO;
using Microsoft.Win32;
using System.Windows.Threading;

namespace VelvoVo
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow() 
        {
            InitializeComponent();
            this.Title = App.sAppTitleName;
            // Everything below runs only when App reported no startup error. Otherwise
            // Window_Loaded closes the window and exits.
            if (App.iStartupError == App.ErrorCode.MSI_ERR_NOTHING)
            {
                SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
                // The shared register object is used by the buttons here and by Installer.
                App._DVDRegisterObj = new DVDRegister.DVDRegisterObj();

                // The work directory is read from the machine registry. All bitmap, banner and
                // installer paths are built on it. If the key or value is missing, OpenSubKey or
                // GetValue returns null and the next line throws.
                RegistryKey RegKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\PELRAVEL\\VelvoVo");
                App.sWorkDir = RegKey.GetValue("WorkDir").ToString();

                // Live mode skips the IsShowWindow polling and shows the window at once. Its setup
                // is the same as the Show branch below.
                if (App.bLiveMode)
                {
                    // Every .bmp in BMP\default joins the slideshow first. DefCount records how
                    // many there are, so Download_Ads_Completed can jump past them to the banners.
                    DirectoryInfo dirInfo = new DirectoryInfo(App.sWorkDir + "\\BMP\\default");
                    FileInfo[] Files = dirInfo.GetFiles("*.bmp");
                    App.DefCount = Files.Count();
                    foreach (FileInfo file in Files)
                    {
                        App.listURL.Add(file.FullName);
                    }

                    if (App._DVDRegisterObj.IsNetwork)
                    {
                        // The one-second timer runs Download_Ads on the dispatcher after the
                        // constructor returns. Download_Ads stops the timer after one pass.
                        App.timer_ImgDownload = new DispatcherTimer();
                        App.timer_ImgDownload.Tick += new EventHandler(Download_Ads);
                        App.timer_ImgDownload.Interval = TimeSpan.FromSeconds(1);
                        App.timer_ImgDownload.Start();
                    }

                    App._DVDRegisterObj.ClearRemainderCounter();
                    // Set bitmap
                    Uri _source = new Uri(App.listURL[App.showImage], UriKind.RelativeOrAbsolute);
                    // The first image appears at once, which requires listURL to have an entry at
                    // App.showImage. The timer below then advances through the list.
                    Image_View.Source = BitmapFromUri(_source);
                    // Create a timer and start it to let the bitmap source change
                    App.timer_ImgChange = new DispatcherTimer();
                    App.timer_ImgChange.Tick += new EventHandler(dispatcherTimer_Tick);
                    App.timer_ImgChange.Interval = TimeSpan.FromSeconds(5);
                    App.timer_ImgChange.Start();

                    if (App._DVDRegisterObj.IsNetwork)
                    {
                        // LightUp\SN holds a comma-separated list of numbers already reported.
                        // save starts as that list and gains each number reported now.
                        string lightup = App._IniFile.IniReadValue("LightUp", "SN");
                        StringBuilder save = new StringBuilder();
                        save.Append(lightup);
                        string SNumber = App._DVDRegisterObj.SerialNumber;
                        // Contains tests for the number as a substring of the stored list, and an
                        // empty serial number is never sent.
                        if (!String.IsNullOrEmpty(SNumber) && !lightup.Contains(SNumber))
                        {
                            string date = DateTime.Now.ToString("yyyy-MM-dd");
                            App._WebObject = new WebObject();
                            // The serial number and today's date go into the URL itself, so the
                            // request is sent with an empty suffix. Its result is not checked, so
                            // the number is recorded as reported either way.
                            App._WebObject.sStaticURL = ("https://register.vendor.example/ap_register/mb/" + SNumber + "?b=" + date + "&s=Liveupdate");
                            App._WebObject.WebClientRequest("");

                            // A comma is added only when the list already has an entry. For
                            // example, an empty list becomes "A1", then "A1,B2".
                            if (save.Length != 0) save.Append(",");
                            save.Append(SNumber);
                        }

                        // VGA\SN is another comma-separated list. Each entry not found in the
                        // original lightup text is reported the same way under the vga path.
                        string VGASList = App._IniFile.IniReadValue("VGA", "SN");
                        if (!String.IsNullOrEmpty(VGASList))
                        {
                            string[] VGAList = VGASList.Split(',');
                            for (int i = 0; i < VGAList.Length; i++)
                            {
                                if (!lightup.Contains(VGAList[i]))
                                {
                                    string date = DateTime.Now.ToString("yyyy-MM-dd");
                                    App._WebObject = new WebObject();
                                    App._WebObject.sStaticURL = ("https://register.vendor.example/ap_register/vga/" + VGAList[i] + "?b=" + date + "&s=Liveupdate");
                                    App._WebObject.WebClientRequest("");

                                    if (save.Length != 0) save.Append(",");
                                    save.Append(VGAList[i]);
                                }
                            }
                        }
                        // Written back even when nothing new was added, which rewrites the same
                        // value.
                        App._IniFile.IniWriteValue("LightUp", "SN", save.ToString());
                    }

                    this.Visibility = Visibility.Visible;
                    // Leaving the constructor here skips the polling loop.
                    return;
                }

                // Wait sleeps two seconds on the UI thread each round, so the constructor blocks
                // until IsShowWindow gives Show or Hide or toast mode is set.
                while (true)
                {
                    DVDRegister.DVDRegisterObj.ShowType iShow = App._DVDRegisterObj.IsShowWindow;
                    if (iShow == DVDRegister.DVDRegisterObj.ShowType.Wait && !App.bToastMode)
                    {
                        App._DVDRegisterObj.ClearRemainderCounter();
                        Thread.Sleep(2000);
                    }
                    else if (iShow == DVDRegister.DVDRegisterObj.ShowType.Show || App.bToastMode)
                    {
                        // Same setup as the live-mode branch: default bitmaps, banner timer, first
                        // image, slideshow timer and serial reporting.
                        DirectoryInfo dirInfo = new DirectoryInfo(App.sWorkDir + "\\BMP\\default");
                        FileInfo[] Files = dirInfo.GetFiles("*.bmp");
                        App.DefCount = Files.Count();
                        foreach (FileInfo file in Files)
                        {
                            App.listURL.Add(file.FullName);
                        }

                        if (App._DVDRegisterObj.IsNetwork)
                        {
                            App.timer_ImgDownload = new DispatcherTimer();
                            App.timer_ImgDownload.Tick += new EventHandler(Download_Ads);
                            App.timer_ImgDownload.Interval = TimeSpan.FromSeconds(1);
                            App.timer_ImgDownload.Start();
                        }

                        App._DVDRegisterObj.ClearRemainderCounter();
                        // Set bitmap
                        Uri _source = new Uri(App.listURL[App.showImage], UriKind.RelativeOrAbsolute);
                        Image_View.Source = BitmapFromUri(_source);
                        // Create a timer and start it to let the bitmap source change
                        App.timer_ImgChange = new DispatcherTimer();
                        App.timer_ImgChange.Tick += new EventHandler(dispatcherTimer_Tick);
                        App.timer_ImgChange.Interval = TimeSpan.FromSeconds(5);
                        App.timer_ImgChange.Start();

                        if (App._DVDRegisterObj.IsNetwork)
                        {
                            string lightup = App._IniFile.IniReadValue("LightUp", "SN");
                            StringBuilder save = new StringBuilder();
                            save.Append(lightup);
                            string SNumber = App._DVDRegisterObj.SerialNumber;
                            if (!String.IsNullOrEmpty(SNumber) && !lightup.Contains(SNumber))
                            {
                                string date = DateTime.Now.ToString("yyyy-MM-dd");
                                App._WebObject = new WebObject();
                                App._WebObject.sStaticURL = ("https://register.vendor.example/ap_register/mb/" + SNumber + "?b=" + date + "&s=Liveupdate");
                                App._WebObject.WebClientRequest("");

                                if (save.Length != 0) save.Append(",");
                                save.Append(SNumber);
                            }

                            string VGASList = App._IniFile.IniReadValue("VGA", "SN");
                            if (!String.IsNullOrEmpty(VGASList))
                            {
                                string[] VGAList = VGASList.Split(',');
                                for (int i = 0; i < VGAList.Length; i++)
                                {
                                    if (!lightup.Contains(VGAList[i]))
                                    {
                                        string date = DateTime.Now.ToString("yyyy-MM-dd");
                                        App._WebObject = new WebObject();
                                        App._WebObject.sStaticURL = ("https://register.vendor.example/ap_register/vga/" + VGAList[i] + "?b=" + date + "&s=Liveupdate");
                                        App._WebObject.WebClientRequest("");

                                        if (save.Length != 0) save.Append(",");
                                        save.Append(VGAList[i]);
                                    }
                                }
                            }
                            App._IniFile.IniWriteValue("LightUp", "SN", save.ToString());
                        }

                        this.Visibility = Visibility.Visible;
                        return;
                    }
                    else if (iShow == DVDRegister.DVDRegisterObj.ShowType.Hide)
                    {
                        // Hide leaves the window hidden with no slideshow or timers started.
                        this.Visibility = Visibility.Hidden;
                        return;
                    }
                }
            }
        }

        // MainWindows initiaization
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DisplayChangeUpdateUISize();
            // A startup error closes the window and ends the process with exit code 0.
            if (App.iStartupError != App.ErrorCode.MSI_ERR_NOTHING)
            {
                Close();
                Environment.Exit(0);
                return;
            }

            // Mini mode starts the window minimized once, then clears the flag. Minimizing also
            // fires Window_StateChanged, which hides the window. Otherwise the window is hidden
            // until WM_SHOWAPP or activation shows it.
            if (App.bMiniMode == true)
            {
                this.WindowState = WindowState.Minimized;
                App.bMiniMode = false;
            }
            else
            {
                this.Hide();
            }
        }

        // Listen for WM_SHOWAPP, which a second launch broadcasts to ask this instance to show itself
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Setting handled stops further processing of WM_SHOWAPP. Every other message passes
            // on untouched.
            if (msg == App.WM_SHOWAPP)
            {
                this.Show();
                this.WindowState = WindowState.Normal;
                this.Activate();
                handled = true;
            }
            return IntPtr.Zero;
        }

        // Convert the URI to the bitmap
        public static System.Windows.Media.ImageSource BitmapFromUri(Uri source)
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = source;
            // OnLoad reads the whole file during EndInit, so the bitmap file is not kept open
            // afterwards.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.EndInit();
            return bitmap;
        }

        // The event happens when it counts to 5 seconds
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Any load failure is swallowed, leaving the previous image on screen until the next
            // tick.
            try
            {
                // showImage wraps to 0 on reaching the count, and the post-increment shows the
                // current index before moving on. With 3 entries, the ticks show 0, 1, 2, 0.
                if (App.showImage == App.listURL.Count())
                {
                    App.showImage = 0;
                }
                Uri _source = new Uri(App.listURL[App.showImage++], UriKind.RelativeOrAbsolute);
                Image_View.Source = BitmapFromUri(_source);
            }
            catch (Exception) { }
        }

        // Change window size by DPI value
        private void DisplayChangeUpdateUISize()
        {
            // Called before the App size and scaling fields are read below.
            App.GetResolutionAndDpi(this);
            MainViewBox.Width = App.MainWindowViewSize.Width * App.dScaling;
            MainViewBox.Height = App.MainWindowViewSize.Height * App.dScaling;
            // When both App.Left and App.Top are nonzero, the window's bottom edge sits 4 units
            // above App.Top. For example, Top 1000 with height 200 gives 796. If either is 0, the
            // window goes to the bottom-right corner as in Installer.
            if (App.Left != 0 && App.Top != 0)
            {
                this.Left = App.Left;
                this.Top = App.Top - MainViewBox.Height - 4;
            }
            else
            {
                Left = (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / App.dDPI) - MainViewBox.Width;
                Top = (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height / App.dDPI) - MainViewBox.Height;
            }
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            DisplayChangeUpdateUISize();
        }
        private void Window_Activated(object sender, EventArgs e)
        {
            this.Show();
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Minimizing hides the window, and any other state shows it again.
            if (this.WindowState == System.Windows.WindowState.Minimized)
                this.Hide();
            else
                this.Show();
        }

        // Let MainWindow move by using mouse
        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        // Asserting Button_Close_Click
        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            // Closing through this button resets the remainder counter first.
            App._DVDRegisterObj.DefaultRemainderCounter();
            Close();
        }

        // Asserting Button_Apply_Click
        private void Button_Apply_Click(object sender, RoutedEventArgs e)
        {
            if (RadioButton_Go_Register.IsChecked == true)
            {
                // With the browser present, the register is uninstalled when online or its counter
                // reset when offline. The browser is launched either way.
                if (App._DVDRegisterObj.IsGoogleChrome)
                {
                    if (App._DVDRegisterObj.IsNetwork)
                    {
                        App._DVDRegisterObj.UninstallDVDRegister();
                    }
                    else
                    {
                        App._DVDRegisterObj.DefaultRemainderCounter();
                    }
                    App._DVDRegisterObj.ExecuteGoogleChrome();
                }
                else
                {
                    // Without the browser, live mode offers a download. Other modes go straight to
                    // the Installer window.
                    if (App.bLiveMode)
                    {
                        if (App._DVDRegisterObj.IsNetwork)
                        {
                            if (System.Windows.MessageBox.Show("Please download Google Chrome.", (string)this.FindResource("ML_Title"), System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                // Any earlier Chrome.exe is deleted so the download writes a fresh
                                // file.
                                if (File.Exists(App.sWorkDir + "\\Chrome.exe"))
                                {
                                    File.Delete(App.sWorkDir + "\\Chrome.exe");
                                }

                                // ShowDialog blocks below, so this timer starts the download one
                                // second after the dialog opens. DownloadCompleted closes the
                                // dialog.
                                App.timer_DownloadChrome = new DispatcherTimer();
                                App.timer_DownloadChrome.Tick += new EventHandler(Download_Chrome);
                                App.timer_DownloadChrome.Interval = TimeSpan.FromSeconds(1);
                                App.timer_DownloadChrome.Start();

                                App._Window_Download = new Window_Download();
                                App._Window_Download.ShowDialog();
                                
                            }
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("No internet connection.\nPlease reconnect your internet connection and try again.");
                        }
                    }
                    else
                    {
                        InstallGoogleChrome();
                    }
                }
            }
            else if (RadioButton_Never_Reminder.IsChecked == true)
            {
                // Never remind uninstalls the register and closes the window.
                App._DVDRegisterObj.UninstallDVDRegister();
                Close();
            }
        }

        // Download promotion banners that have not yet expired
        private void Download_Ads(Object sender, EventArgs e)
        {
            // cnt numbers banner files Ads_1.bmp, Ads_2.bmp and so on, in the order kept entries
            // appear. Skipped entries take no number.
            Int32 cnt = 1;
            // Constructing GetJSON sends the request and parses the reply synchronously on the UI
            // thread.
            GetJSON json = new GetJSON();
            foreach(image_info info in json.image_infos)
            {
                if (String.IsNullOrEmpty(info.edate))
                {
                    continue;
                }
                else
                {
                    // edate is compared as text against the current time in yyyy-MM-dd HH:mm:ss
                    // form, so the order holds only when edate uses that layout. Entries ending
                    // now or later are downloaded.
                    if (info.edate.CompareTo(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) >= 0)
                    {
                        WebClient client = new WebClient();
                        client.DownloadFileCompleted += new
                            AsyncCompletedEventHandler(Download_Ads_Completed);
                        // The file joins the slideshow when its download completes.
                        string sAdsFile = App.sWorkDir + "\\BMP\\Ads_" + cnt.ToString() + ".bmp";
                        // The target path doubles as user state, so the completed handler knows
                        // which file to add.
                        client.DownloadFileAsync(new Uri(info.banner), sAdsFile, sAdsFile);
                        cnt += 1;
                    }
                    else
                    {
                        continue;
                    }
                }
            }
            // Stopping the timer here makes the banner fetch run once.
            App.timer_ImgDownload.Stop();
        }

        private void Download_Ads_Completed(Object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            // Each finished banner is appended after the defaults.
            if (e.Error == null && !e.Cancelled)
            {
                App.listURL.Add((string)e.UserState);
            }
            // This runs even on failure. With 3 defaults and a banner added, the next tick shows
            // index 3. If nothing was added, showImage equals the count and the next tick wraps to
            // 0.
            App.showImage = App.DefCount;
        }

        private void Download_Chrome(Object sender, EventArgs e)
        {
            // The download starts only when online. The timer stops in either case, so this runs
            // once per Apply.
            if (App._DVDRegisterObj.IsNetwork)
            {
                App._WebClient = new WebClient();
                App._WebClient.DownloadFileCompleted += new
                    AsyncCompletedEventHandler(DownloadCompleted);
                App._WebClient.DownloadProgressChanged += new
                    System.Net.DownloadProgressChangedEventHandler(DownloadProgressChanged);
                App._WebClient.DownloadFileAsync(new Uri("https://liveupdate.vendor.example/autobios/DVD/UTILITY/OTHER/Google_Chrome/Chrome.exe"), App.sWorkDir + "\\Chrome.exe");
            }
            App.timer_DownloadChrome.Stop();
        }

        private void DownloadProgressChanged(Object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            // The dialog's label and bar follow the percentage WebClient reports.
            App._Window_Download._progressbarText.Content = "Please wait, downloading ... " + e.ProgressPercentage.ToString() + " %";
            App._Window_Download._progressbar.Value = e.ProgressPercentage;
        }

        private void DownloadCompleted(Object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // The progress dialog closes whether the download succeeded or not.
            App._Window_Download.Close();
            // A failed or cancelled download leaves no installer to run.
            if (e.Error == null && !e.Cancelled)
            {
                InstallGoogleChrome();
            }
        }

        private void InstallGoogleChrome()
        {
            App._Installer = new Installer();
            App._Installer.ShowDialog();
            // After the Installer dialog returns, success is handled like Apply with the browser
            // present. Failure only resets the counter, and the main window closes either way.
            if (App.bInstallChrome)
            {
                if (App._DVDRegisterObj.IsNetwork)
                {
                    App._DVDRegisterObj.UninstallDVDRegister();
                }
                else
                {
                    App._DVDRegisterObj.DefaultRemainderCounter();
                }
                App._DVDRegisterObj.ExecuteGoogleChrome();
            }
            else
            {
                App._DVDRegisterObj.DefaultRemainderCounter();
            }
            Close();
        }
    }
}
