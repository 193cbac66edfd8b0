/*
 * Collects log rows in an observable collection bound to the main form's log grid, and can also
 * show a tray balloon. Each operation treats a background thread as being off the UI thread and
 * routes the work through the form's Dispatcher. The grid is bound synchronously with Invoke, but
 * rows and balloons are queued with BeginInvoke, so a background caller goes on before they
 * appear.
 */
using Hardcodet.Wpf.TaskbarNotification;
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;

namespace Process_Monitor
{
    // Класс управлния логами в item
    public class logManager
    {
        mainForm form;
        public string log = "";
        public ObservableCollection<templateTableForLog> array = new ObservableCollection<templateTableForLog>();
        public logManager(mainForm _form)
        {
            form = _form;
            if (Thread.CurrentThread.IsBackground)
                form.Dispatcher.Invoke(new Action(() =>
                {
                    form.dataGridLog.ItemsSource = array;
                }));
            else
                form.dataGridLog.ItemsSource = array;
        }
        /// <summary>
        /// The flag turns the balloon on: true shows a pop-up.
        /// </summary>
        public void setInLog(String action, String msg, bool flagNotification = false)
        {     
            if (Thread.CurrentThread.IsBackground)
                form.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The timestamp holds month/day, a bar, then hours.minutes.seconds separated
                    // by dots, in 24-hour time; it has no year.
                    array.Add(new templateTableForLog(DateTime.Now.ToString("MM/dd | HH.mm.ss"), action, msg));
                }));
            else
                array.Add(new templateTableForLog(DateTime.Now.ToString("MM/dd | HH.mm.ss"), action, msg));
            if (Thread.CurrentThread.IsBackground)
                if (flagNotification)
                    form.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The balloon uses action as its title and msg as its text, always with
                        // the warning icon.
                        form.notifyIcon1.ShowBalloonTip(action, msg, BalloonIcon.Warning);
                    }));
            if (!Thread.CurrentThread.IsBackground)
                if (flagNotification)
                    form.notifyIcon1.ShowBalloonTip(action, msg, BalloonIcon.Warning);
        }
        void saveInFile() { }

        }
}
