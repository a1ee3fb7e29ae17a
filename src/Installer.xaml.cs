/*
 * Shows a window offering to install the browser, sized by App's scaling values and placed at the
 * bottom-right of the primary screen's working area. The size is recomputed whenever display
 * settings change. The install button stores the result of InstallGoogleChrome in
 * App.bInstallChrome and closes the window. MainWindow reads that flag once ShowDialog returns.
 */
using System;
using System.Windows;
using Microsoft.Win32;

namespace VelvoVo
{
    /// <summary>
    /// Installer.xaml 的互動邏輯
    /// </summary>
    public partial class Installer : Window
    {
        public Installer()
        {
            InitializeComponent();
            Title = (string)this.FindResource("ML_Title");
            DisplayChangeUpdateUISize();
            SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);
            Closed += new EventHandler(Installer_Closed);
        }

        // The static event would otherwise keep the closed window alive and resizing
        private void Installer_Closed(object sender, EventArgs e)
        {
            SystemEvents.DisplaySettingsChanged -= new EventHandler(SystemEvents_DisplaySettingsChanged);
        }

        private void DisplayChangeUpdateUISize()
        {
            // The box is the base view size times App.dScaling, e.g. 400 × 1.5 = 600 wide.
            InstallViewBox.Width = App.InstallWindowViewSize.Width * App.dScaling;
            InstallViewBox.Height = App.InstallWindowViewSize.Height * App.dScaling;

            // Left is the screen width divided by App.dDPI minus the box width, so the right edge
            // meets that scaled width. For example, 1920 / 1.25 = 1536, minus a 600 box gives
            // 1136. Top does the same with the working-area height.
            Left = (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / App.dDPI) - InstallViewBox.Width;
            Top = (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height / App.dDPI) - InstallViewBox.Height;
        }

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            DisplayChangeUpdateUISize();
        }

        private void Button_Install_Click(object sender, RoutedEventArgs e)
        {
            // The button shows a waiting text and is disabled while the install call runs.
            Button_Install.Content = this.FindResource("ML_Waiting");
            Button_Install.IsEnabled = false;
            
            // The outcome must be in App.bInstallChrome before Close, because the caller's
            // ShowDialog returns then and reads it.
            if (App._DVDRegisterObj.InstallGoogleChrome())
            {
                App.bInstallChrome = true;
            }
            else
            {
                App.bInstallChrome = false;
            }
            Close();
        }
    }
}
