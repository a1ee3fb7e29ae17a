/*
 * Download progress window: closing it while _progressbar.Value is anything but exactly 100
 * cancels App._WebClient's transfer and ends the whole process; at 100 it closes normally.
 */
using System;
using System.Windows;
namespace VelvoVo
{
    /// <summary>
    /// Window_Download.xaml 的互動邏輯
    /// </summary>
    public partial class Window_Download : Window
    {
        private void Window_Download_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_progressbar.Value != 100)
            {
                App._WebClient.CancelAsync();
                Environment.Exit(0);
            }
        }
        public Window_Download()
        {
            InitializeComponent();
            Closing += new System.ComponentModel.CancelEventHandler(Window_Download_Closing);
        }
    }
}
