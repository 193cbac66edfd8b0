// Stand-in for the tray library Hardcodet.NotifyIcon.Wpf, which is not served here: only what
// logManager.cs uses, handed on to the TaskbarIcon of H.NotifyIcon.Wpf.
using H.NotifyIcon.Core;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        Warning = NotificationIcon.Warning
    }

    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            ShowNotification(title, message, (NotificationIcon)symbol);
        }
    }
}
