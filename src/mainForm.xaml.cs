using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Process_Monitor
{
    public partial class mainForm : Window
    {
        /// <summary>
        /// Main window: the process grid refreshed every settings.speedUpdateProcessInSec seconds,
        /// the log grid and the tray icon.
        /// </summary>
        processManager manager;
        processVisualizationTable table;
        DispatcherTimer timer = new DispatcherTimer();

        public mainForm()
        {
            InitializeComponent();
            settings.loadSettingsFromFile();
            manager = new processManager(this);
            table = new processVisualizationTable(this);
            timer.Interval = TimeSpan.FromSeconds(settings.speedUpdateProcessInSec);
            timer.Tick += timer_Tick;
            timer.Start();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // The database loop changes ramMemoryProcess meanwhile, so a copy is taken, and a pass
            // that still fails is left to the next tick.
            try
            {
                table.setCollection(manager.ramMemoryProcess.ToList());
            }
            catch
            {
                return;
            }
            dataGridProcess.ItemsSource = table.getList();
        }

        private void mainForm_Closing(object sender, CancelEventArgs e)
        {
            timer.Stop();
            // The database loop writes dbOldProcess.txt when it ends.
            manager.stopUpdateRamMemoryProcessDataBase();
            manager.forUpdateRamMemoryProcessDataBase.Wait();
            settings.saveSettingsInFile();
        }
    }
}
