using System;
using System.Collections.Generic;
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
            // The new ItemsSource drops the selection, so the same row is selected again.
            templateTable selected = dataGridProcess.SelectedItem as templateTable;
            List<templateTable> rows = table.getList();
            dataGridProcess.ItemsSource = rows;
            if (selected != null)
                dataGridProcess.SelectedItem = rows.FirstOrDefault((i) => i.id == selected.id && i.name == selected.name);
        }

        /// <summary>
        /// The database entry of the selected row, or null when no row is selected or its file
        /// could not be read.
        /// </summary>
        private process getSelectedProcess()
        {
            templateTable row = dataGridProcess.SelectedItem as templateTable;
            if (row == null)
                return null;
            process item = manager.getProcessFromDB(row.id, row.name);
            if (item == null)
                MessageBox.Show("Нет сведений о процессе " + row.name + ": не удалось прочитать его файл.", "Информация о процессе");
            return item;
        }

        private void infoButton_Click(object sender, RoutedEventArgs e)
        {
            process item = getSelectedProcess();
            if (item == null)
                return;
            new infoForm(item).ShowDialog();
            manager.setSettingsFromProcessForm(item);
        }

        private void killButton_Click(object sender, RoutedEventArgs e)
        {
            templateTable row = dataGridProcess.SelectedItem as templateTable;
            if (row != null)
                manager.killProcess(row.id, row.name);
        }

        private void killTreeButton_Click(object sender, RoutedEventArgs e)
        {
            process item = getSelectedProcess();
            if (item != null)
                manager.killProcessTree(ref item);
        }

        private void whiteListButton_Click(object sender, RoutedEventArgs e)
        {
            manager.setProcessInWhiteList();
        }

        private void pauseButton_Click(object sender, RoutedEventArgs e)
        {
            manager.pauseUpdateRamMemoryProcessDataBase();
        }

        private void startButton_Click(object sender, RoutedEventArgs e)
        {
            manager.startUpdateRamMemoryProcessDataBase();
        }

        private void textBox1_GotFocus(object sender, RoutedEventArgs e)
        {
            if (textBox1.Text == "Поиск")
                textBox1.Text = "";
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
