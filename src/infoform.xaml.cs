/*
 * Shows one process record's name and detection date, with whitelist and blacklist checkboxes. On
 * closing, the checkbox states are written back into the same process object the caller passed in,
 * so the caller sees the edits once the window closes. The button opens the VirusTotal page for
 * the file's hash.
 */
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

namespace Process_Monitor
{
    public partial class infoForm : Window
    {
        public process itemProcess;
        public infoForm(process item)
        {
            InitializeComponent();
            itemProcess = item;
            processNameTB.Text = item.name;
            infoOfDate.DisplayDate = item.timeDetection;
            whiteLCB.IsChecked = item.whiteList;
            blackLCB.IsChecked = item.blackList;
        }

        private void infoOfProcessForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            itemProcess.blackList = (bool)blackLCB.IsChecked;
            itemProcess.whiteList = (bool)whiteLCB.IsChecked;
        }

        private void whiteLCB_Checked(object sender, RoutedEventArgs e)
        {
            // Each Checked handler clears the other box, so at most one list flag is set when the
            // form closes.
            blackLCB.IsChecked = false;
        }

        private void blackLCB_Checked(object sender, RoutedEventArgs e)
        {
            whiteLCB.IsChecked = false;
        }

        private void VTButton_Click(object sender, RoutedEventArgs e)
        {
                Process.Start($"https://www.virustotal.com/gui/file/{itemProcess.hash}");
        }
    }
}
