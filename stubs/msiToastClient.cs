// Stand-in for the maker's notification library, which can't be had. It puts the text up as a
// Windows Forms NotifyIcon balloon, and a click on the balloon raises ActivatedEvent with the
// activation argument that the program also takes on its command line.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace msi.Toast.Client
{
    public class msiToastClient
    {
        public class ResultEventArgs : EventArgs
        {
            public string result;
        }

        public event EventHandler<ResultEventArgs> ActivatedEvent;

        private readonly NotifyIcon _NotifyIcon = new NotifyIcon();

        public msiToastClient(string appId, string iconPath, string workDir)
        {
            _NotifyIcon.BalloonTipClicked += (sender, e) =>
                ActivatedEvent?.Invoke(this, new ResultEventArgs { result = "/Status=UserActivate" });
        }

        public void Show(string iconPath, string text)
        {
            _NotifyIcon.Icon = new Icon(iconPath);
            _NotifyIcon.Visible = true;
            _NotifyIcon.ShowBalloonTip(10000, "", text, ToolTipIcon.None);
        }
    }
}
