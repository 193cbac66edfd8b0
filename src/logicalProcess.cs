/*
 * Watches the processes running on Windows, remembers each executable it has seen, and stops
 * processes according to white and black lists and the chosen mode. The constructor starts a task
 * running updateRamMemoryProcessDataBase. Each pass of that loop first aligns
 * ramMemoryProcessStruct (id and name) with the current process snapshot. It then syncs
 * ramMemoryProcess (live entries), fills in their file paths, merges saved list flags from
 * ramMemoryProcessDataBase (entries keyed by infoForDiff) and hands new or listed processes to
 * processCleaning. The saved list is loaded from a tab-separated file once this program finds its
 * own entry, and is written back when the loop stops. processVisualizationTable turns these lists
 * into rows for display, and the static settings class holds the mode, the file paths and the
 * column flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.Diagnostics;
using System.Security.Cryptography;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Documents;

namespace Process_Monitor
{
    /// <summary>
    /// Owns the three process lists and the loops that refresh them. The lists are plain List
    /// fields, read and changed both by the worker task and by the public methods below.
    /// </summary>
    public class processManager
    {
        logManager log;
        /// <summary>
        /// Live entry for this program itself. It stays null until the worker matches it by id,
        /// name and main module path, and that match is what triggers the one-time load of the
        /// saved list.
        /// </summary>
        process myProcess;

        /// <summary>
        /// For each loop, the Stop flag ends the loop after its current pass, the Pause flag holds
        /// it after a pass, and the State flag is true while the loop body is running.
        /// </summary>
        public Thread forUpdateRamMemoryProcessStruct;
        private bool flagStopUpdateRamMemoryProcessStruct = false;
        private bool flagPauseUpdateRamMemoryProcessStruct = false;
        private bool flagStateUpdateRamMemoryProcessStruct = false;

        public Thread forUpdateRamMemoryProcess;
        private bool flagStopUpdateRamMemoryProcess = false;
        private bool flagPauseUpdateRamMemoryProcess = false;
        private bool flagStateUpdateRamMemoryProcess = false;

        /// <summary>
        /// Created and started in the constructor. It runs updateRamMemoryProcessDataBase, which
        /// does the work of both thread loops above in one pass.
        /// </summary>
        public Task forUpdateRamMemoryProcessDataBase;
        private bool flagStopUpdateRamMemoryProcessDataBase = false;
        private bool flagPauseUpdateRamMemoryProcessDataBase = false;
        private bool flagStateUpdateRamMemoryProcessDataBase = false;

        /// <summary>
        /// Sequential layout keeps the fields in declaration order, so the size and offsets match
        /// the block that NtQueryInformationProcess fills for information class 0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct PROCESS_BASIC_INFORMATION
        {
            public uint ExitStatus;
            public IntPtr PebBaseAddress;
            public IntPtr AffinityMask;
            public int BasePriority;
            public IntPtr UniqueProcessId;
            public IntPtr InheritedFromUniqueProcessId;
        }
        /// <summary>
        /// Returns an NTSTATUS, where 0 means success. getOwnerId passes class 0,
        /// ProcessBasicInformation.
        /// </summary>
        [DllImport("ntdll.dll", SetLastError = true)]
        private static extern uint NtQueryInformationProcess(IntPtr ProcessHandle, uint ProcessInformationClass, ref PROCESS_BASIC_INFORMATION ProcessInformation, int ProcessInformationLength, out int ReturnLength);

        /// <summary>
        /// Keeps ramMemoryProcessStruct index-aligned with the order of Process.GetProcesses, about
        /// every 50 ms. Only slots whose id or name changed get a new object. For example, the list
        /// [A,B,C,D] against the snapshot [A,C,E] becomes [A,C,E]: slot 1 is replaced by C, slot 2
        /// by E, and slot 3 is removed.
        /// </summary>
        private void updateRamMemoryProcessStruct()
        {
            flagStateUpdateRamMemoryProcessStruct = true;
            while (!flagStopUpdateRamMemoryProcessStruct)
            {
                Process[] tmp = Process.GetProcesses();
                for (int i = 0; i < tmp.Length; i++)
                {
                    // Any exception while reading a process leaves that slot as it was, and the
                    // loop goes on with the next index.
                    try
                    {
                        // An index past the end of the list means the snapshot is longer, so the
                        // entry is appended.
                        if (i > ramMemoryProcessStruct.Count - 1)
                        {
                            ramMemoryProcessStruct.Add(new simpleProcess(tmp[i].Id, tmp[i].ProcessName));
                        }
                        else
                        {
                            if (ramMemoryProcessStruct[i].id != tmp[i].Id || ramMemoryProcessStruct[i].name != tmp[i].ProcessName)
                            {
                                ramMemoryProcessStruct[i] = (new simpleProcess(tmp[i].Id, tmp[i].ProcessName));
                            }
                        }
                    }
                    catch
                    {

                    }
                }
                // Slots past the current number of processes belong to processes that exited.
                if (ramMemoryProcessStruct.Count > tmp.Length)
                {
                    ramMemoryProcessStruct.RemoveRange(tmp.Length, ramMemoryProcessStruct.Count - tmp.Length);
                }
                // While paused, the loop checks the flags again after each one-second sleep.
                // Clearing the pause flag or setting the stop flag lets the loop continue.
                while (flagPauseUpdateRamMemoryProcessStruct && !flagStopUpdateRamMemoryProcessStruct)
                {
                    sleep(1);
                }
                System.Threading.Thread.Sleep(50);
            }
            flagStateUpdateRamMemoryProcessStruct = false;
        }
        public void startUpdateRamMemoryProcessStruct()
        {
            flagPauseUpdateRamMemoryProcessStruct = false;
        }
        public void stopUpdateRamMemoryProcessStruct()
        {
            flagStopUpdateRamMemoryProcessStruct = true;
        }
        public void pauseUpdateRamMemoryProcessStruct()
        {
            flagPauseUpdateRamMemoryProcessStruct = true;
        }
        public bool updateRamMemoryProcessStructIsRunning()
        {
            return flagStateUpdateRamMemoryProcessStruct;
        }

        /// <summary>
        /// Builds placeholder entries from ramMemoryProcessStruct, about every 250 ms. Each has an
        /// empty file, hash and time, a length of -1, running set to true and both lists off. The
        /// updateRamMemoryProcess overload then adds the unseen ones to ramMemoryProcess and drops
        /// the entries whose process is gone.
        /// </summary>
        private void updateRamMemoryProcess()
        {
            flagStateUpdateRamMemoryProcess = true;
            while (!flagStopUpdateRamMemoryProcess)
            {
                List<process> tmp = new List<process>();


                for (int i = 0; i < ramMemoryProcessStruct.Count; i++)
                {
                    tmp.Add(new process(ramMemoryProcessStruct[i].id
                                                           , ramMemoryProcessStruct[i].name
                                                           , "",
                                                           "",
                                                           "",
                                                           -1,
                                                           true,
                                                           false,
                                                           false));
                }
                updateRamMemoryProcess(ref tmp);
                while (flagPauseUpdateRamMemoryProcess && !flagStopUpdateRamMemoryProcess)
                {
                    sleep(1);
                }
                System.Threading.Thread.Sleep(250);
            }
            flagStateUpdateRamMemoryProcess = false;
        }
        /// <summary>
        /// Only clears the pause flag. It does not create or start any thread or task.
        /// </summary>
        public void startUpdateRamMemoryProcess()
        {
            flagPauseUpdateRamMemoryProcess = false;
        }
        public void stopUpdateRamMemoryProcess()
        {
            flagStopUpdateRamMemoryProcess = true;
        }
        public void pauseUpdateRamMemoryProcess()
        {
            flagPauseUpdateRamMemoryProcess = true;
        }
        public bool updateRamMemoryProcessIsRunning()
        {
            return flagStateUpdateRamMemoryProcess;
        }

        /// <summary>
        /// The main worker pass. It syncs the struct list, then the live list and their paths,
        /// finds this program and loads the saved list once, copies saved flags onto live entries,
        /// records unseen executables, and finally applies the mode through processCleaning. When
        /// stopped, it writes the saved list to file.
        /// </summary>
        public void updateRamMemoryProcessDataBase()
        {
            flagStateUpdateRamMemoryProcessDataBase = true;
            while (!flagStopUpdateRamMemoryProcessDataBase)
            {
                // One snapshot is used for the whole pass, and its Process objects are disposed
                // once the paths have been read.
                Process[] processes = Process.GetProcesses();
                #region update struct
                {
                    // Same index-aligned sync as in updateRamMemoryProcessStruct, using this
                    // pass's snapshot.
                    for (int i = 0; i < processes.Length; i++)
                    {
                        try
                        {
                            if (i > ramMemoryProcessStruct.Count - 1)
                            {
                                ramMemoryProcessStruct.Add(new simpleProcess(processes[i].Id, processes[i].ProcessName));
                            }
                            else
                            {
                                if (ramMemoryProcessStruct[i].id != processes[i].Id || ramMemoryProcessStruct[i].name != processes[i].ProcessName)
                                {
                                    ramMemoryProcessStruct[i] = (new simpleProcess(processes[i].Id, processes[i].ProcessName));
                                }
                            }
                        }
                        catch
                        {

                        }
                    }
                    if (ramMemoryProcessStruct.Count > processes.Length)
                    {
                        ramMemoryProcessStruct.RemoveRange(processes.Length, ramMemoryProcessStruct.Count - processes.Length);
                    }
                }
                #endregion
                #region update ramMemoryProcess
                {

                    // The entries start with no file path. infoForDiff only becomes usable after
                    // the path loop below sets the path.
                    List<process> tmp = new List<process>();

                    for (int i = 0; i < ramMemoryProcessStruct.Count; i++)
                    {
                        tmp.Add(new process(ramMemoryProcessStruct[i].id
                                                               , ramMemoryProcessStruct[i].name
                                                               , "",
                                                               "",
                                                               "",
                                                               -1,
                                                               true,
                                                               false,
                                                               false));
                    }
                    updateRamMemoryProcess(ref tmp);
                    // Matches each snapshot process to a live entry by id and name and copies in
                    // the main module path when it differs. MainModule throws for processes whose
                    // modules cannot be read, and the catch leaves those entries without a path.
                    for (int i = 0; i < processes.Length; i++)
                    {
                        for (int j = 0; j < ramMemoryProcess.Count; j++)
                        {
                            try
                            {
                                if (processes[i].Id == ramMemoryProcess[j].id && processes[i].ProcessName == ramMemoryProcess[j].name && processes[i].MainModule.FileName != ramMemoryProcess[j].file)
                                {
                                    ramMemoryProcess[j].setPathToFile(processes[i].MainModule.FileName);
                                    // Only one live entry per id and name is expected, so the
                                    // search stops at the first path update.
                                    break;
                                }
                            }
                            catch { }
                        }
                    }
                    foreach (Process item in processes)
                    {
                        item.Dispose();
                    }

                    // Runs on each pass until this program's own entry is found. Setting myProcess
                    // before calling getOldProcessFromFile makes the file load happen only once.
                    if (myProcess == null)
                    {

                        Process tmp2 = Process.GetCurrentProcess();

                        for (int j = 0; j < ramMemoryProcess.Count; j++)
                        {
                            if (ramMemoryProcess[j].id == tmp2.Id && ramMemoryProcess[j].name == tmp2.ProcessName && ramMemoryProcess[j].file == tmp2.MainModule.FileName)
                            {
                                ramMemoryProcess[j].myProcess = true;
                                // The own entry is put on the white list and off the black list,
                                // so the list rules never stop this program.
                                ramMemoryProcess[j].setSettings(true, false);
                                myProcess = ramMemoryProcess[j];
                                getOldProcessFromFile();
                                break;
                            }
                        }

                    }
                    // Saved entries carry their detection time and list flags over to live entries
                    // that have the same infoForDiff, and are running while such an entry exists.
                    // Entries with an empty infoForDiff never take part, because an empty key would
                    // match every entry that has no path.
                    for (int j = 0; j < ramMemoryProcessDataBase.Count; j++)
                    {
                        bool running = false;
                        for (int i = 0; i < ramMemoryProcess.Count; i++)
                        {
                            if (ramMemoryProcessDataBase[j].infoForDiff == ramMemoryProcess[i].infoForDiff && ramMemoryProcess[i].infoForDiff != "")
                            {
                                ramMemoryProcess[i].timeDetection = ramMemoryProcessDataBase[j].timeDetection;
                                ramMemoryProcess[i].setSettings(ramMemoryProcessDataBase[j].whiteList, ramMemoryProcessDataBase[j].blackList);
                                running = true;
                            }
                        }
                        ramMemoryProcessDataBase[j].running = running;
                    }
                    // Collects the entries added to the saved list in this pass, so
                    // processCleaning can report them as new.
                    List<process> newFileProcess = new List<process>();
                    for (int j = 0; j < ramMemoryProcess.Count; j++)
                    {
                        // An empty infoForDiff counts as absent here, but the check below keeps
                        // such entries out of the saved list.
                        if (!hasInRamMemoryProcessDataBase(ramMemoryProcess[j].infoForDiff))
                        {

                            // The copy stored in the saved list gets id -1 and an empty hash. Its
                            // detection time is passed as a string, and the length is converted to
                            // int.
                            process newItem = new process(-1,
                                    ramMemoryProcess[j].name,
                                    ramMemoryProcess[j].file,
                                    "",
                                    ramMemoryProcess[j].timeDetection.ToString(),
                                    Convert.ToInt32(ramMemoryProcess[j].len),
                                    ramMemoryProcess[j].running,
                                    ramMemoryProcess[j].whiteList,
                                    ramMemoryProcess[j].blackList
                                );
                            // Skips an entry that equals this program's own entry in name, hash
                            // and file.
                            if (newItem.name != myProcess.name || newItem.hash != myProcess.hash || newItem.file != myProcess.file)
                            {

                                if (newItem.infoForDiff != "")
                                {
                                    ramMemoryProcessDataBase.Add(newItem);
                                    newFileProcess.Add(newItem);
                                }
                            }

                        }
                    }


                    // Runs after the comparisons above, so the newItem state is updated only after
                    // this pass has used it.
                    for (int j = 0; j < ramMemoryProcess.Count; j++)
                    {
                        ramMemoryProcess[j].updateFlagNewItem();
                    }
                    processCleaning(ref newFileProcess);
                }
                #endregion
                while (flagPauseUpdateRamMemoryProcessDataBase && !flagStopUpdateRamMemoryProcessDataBase)
                {
                    sleep(1);
                }
                // Cleared after each finished pass, so it is true only until the first pass
                // completes.
                flagNotIteration = false;
                System.Threading.Thread.Sleep(50);
            }

            // Runs once the stop flag ends the loop, so the list flags and detection times outlive
            // the run.
            setAllProcessToFile();

            flagStateUpdateRamMemoryProcessDataBase = false;
        }
        public void startUpdateRamMemoryProcessDataBase()
        {
            flagPauseUpdateRamMemoryProcessDataBase = false;
        }
        public void stopUpdateRamMemoryProcessDataBase()
        {
            flagStopUpdateRamMemoryProcessDataBase = true;
        }
        public void pauseUpdateRamMemoryProcessDataBase()
        {
            flagPauseUpdateRamMemoryProcessDataBase = true;
        }
        public bool updateRamMemoryProcessDataBaseIsRunning()
        {
            return flagStateUpdateRamMemoryProcessDataBase;
        }

        /// <summary>
        /// Returns false for an empty key even when entries with empty keys exist.
        /// </summary>
        private bool hasInRamMemoryProcessDataBase(string infoForDiff)
        {
            for (int i = 0; i < ramMemoryProcessDataBase.Count; i++)
            {
                if (ramMemoryProcessDataBase[i].infoForDiff == infoForDiff && infoForDiff != "")
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Matches on both id and name, because an id alone may be reused by a later process.
        /// </summary>
        public bool hasInRamMemoryProcess(int id, string name)
        {
            for (int i = 0; i < ramMemoryProcess.Count; i++)
            {
                if (ramMemoryProcess[i].id == id && ramMemoryProcess[i].name == name)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Known executables, keyed by infoForDiff. Entries hold the detection time, list flags and
        /// running state, and are saved to settings.dbOldProcessPath.
        /// </summary>
        public List<process> ramMemoryProcessDataBase = new List<process>();
        /// <summary>
        /// Entries for the processes running now, matched by id and name. Each gets an ownerId when
        /// it is added.
        /// </summary>
        public List<process> ramMemoryProcess = new List<process>();
        /// <summary>
        /// Light id-and-name snapshot, index-aligned with the order of Process.GetProcesses.
        /// </summary>
        public List<simpleProcess> ramMemoryProcessStruct = new List<simpleProcess>();

        private Boolean flagNotIteration = true;
        /// <summary>
        /// Starts the database worker at once. It runs until stopUpdateRamMemoryProcessDataBase is
        /// called.
        /// </summary>
        public processManager(mainForm _form)
        {
            log = new logManager(_form);
            log.setInLog("Запуск мониторинга", "", false);
            forUpdateRamMemoryProcessDataBase = new Task(updateRamMemoryProcessDataBase);
            forUpdateRamMemoryProcessDataBase.Start();
        }

        /// <summary>
        /// Waits sec seconds in one-second steps and returns early once
        /// flagStopUpdateRamMemoryProcess is set. Each pause loop checks its own stop flag between
        /// calls.
        /// </summary>
        private void sleep(int sec)
        {
            int tmp = 0;
            while (tmp < sec && !flagStopUpdateRamMemoryProcess)
            {
                tmp++;
                System.Threading.Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// Does one synchronous refresh instead of a worker pass and returns the ramMemoryProcess
        /// list itself. Processes whose main module cannot be read throw inside the lambda and are
        /// skipped entirely. Unseen keys are added to the saved list, and saved entries are marked
        /// running or not with their current id and owner. The live list is then synced and
        /// processCleaning applies the black list.
        /// </summary>
        public List<process> getProcess()
        {
            List<process> tmp = new List<process>();
            List<process> newFileProcess = new List<process>();
            List<process> onLine = new List<process>();
            Process[] processes = Process.GetProcesses();

            // All is used as a loop. The lambda returns true for every element, so each process is
            // visited.
            processes.All((i) =>
            {
                try
                {

                    process newItem = new process(
                        i.Id,
                        i.ProcessName,
                        i.MainModule.FileName,
                        "",
                        "",
                        -1,
                        true,
                        false,
                        false
                        );

                    tmp.Add(newItem);


                    bool flagProcess = true;
                    int indexItemDB = -1;
                    // flagProcess ends up false only when some saved entry has the same
                    // infoForDiff, because the loop breaks there. With an empty saved list it
                    // stays true and the item is added as new.
                    for (int j = 0; j < ramMemoryProcessDataBase.Count; j++)
                    {
                        flagProcess = !(ramMemoryProcessDataBase[j].infoForDiff == newItem.infoForDiff);
                        indexItemDB = ramMemoryProcessDataBase[j].infoForDiff == newItem.infoForDiff ? -1 : ramMemoryProcessDataBase.IndexOf(ramMemoryProcessDataBase[j]);
                        if (!flagProcess)
                        {
                            break;
                        }
                    }
                    if (flagProcess)
                    {
                        ramMemoryProcessDataBase.Add(newItem);
                        newFileProcess.Add(newItem);
                    }
                    else if (indexItemDB != -1 && !flagProcess)
                    {
                        ramMemoryProcessDataBase[indexItemDB].updateFlagNewItem();
                    }
                }
                catch { }
                return true;
            });

            // A saved entry counts as running when any current process has the same key. It then
            // takes that process's id, so later kills and owner lookups use the live id.
            for (int i = 0; i < ramMemoryProcessDataBase.Count; i++)
            {
                bool flagProcess = false;
                int processID = -1;
                for (int j = 0; j < tmp.Count; j++)
                {
                    if (ramMemoryProcessDataBase[i].infoForDiff == tmp[j].infoForDiff)
                    {
                        flagProcess = true;
                        processID = tmp[j].id;
                        break;
                    }
                }

                if (!flagProcess)
                {
                    ramMemoryProcessDataBase[i].running = false;
                }
                else if (flagProcess)
                {
                    ramMemoryProcessDataBase[i].running = true;
                    ramMemoryProcessDataBase[i].id = processID;
                    ramMemoryProcessDataBase[i].ownerId = getOwnerId(ramMemoryProcessDataBase[i]);
                    onLine.Add(ramMemoryProcessDataBase[i]);
                }

            }

            ramMemoryProcessDataBase.ForEach((i) =>
            {
                i.updateFlagNewItem();
            });

            // tmp holds entries that already have their paths, so live entries added here carry
            // their file.
            updateRamMemoryProcess(ref tmp);
            processCleaning(newFileProcess, onLine);
            return ramMemoryProcess;
        }
        /// <summary>
        /// Adds each entry of tmp not yet in the live list, then removes the live entries missing
        /// from tmp. The result holds exactly the id-and-name pairs in tmp.
        /// </summary>
        private void updateRamMemoryProcess(ref List<process> tmp)
        {
            for (int i = 0; i < tmp.Count; i++)
            {
                addNew(tmp[i]);
            }
            updateStateProcess(ref tmp);

        }
        /// <summary>
        /// Looks for a live entry with the same id and name. A new one is marked running and gets
        /// its parent id from the native query. An existing one only has its newItem state updated.
        /// </summary>
        private void addNew(process item)
        {
            bool flag = true;
            int id = -1;
            for (int i = 0; i < ramMemoryProcess.Count; i++)
            {
                if (item.id == ramMemoryProcess[i].id && item.name == ramMemoryProcess[i].name)
                {
                    flag = false;
                    id = i;
                    break;
                }
            }
            if (flag)
            {

                item.running = true;
                item.ownerId = getOwnerId(item);
                ramMemoryProcess.Add(item);
            }
            else if (!flag)
            {
                ramMemoryProcess[id].updateFlagNewItem();
            }
        }
        /// <summary>
        /// Removes each live entry whose id and name do not appear in tmp. After RemoveAt(i), i--
        /// rechecks the entry that moved into slot i. For example, with [A,B,C] and tmp [A,C], B is
        /// removed and C is then checked at index 1.
        /// </summary>
        private void updateStateProcess(ref List<process> tmp)
        {
            for (int i = 0; i < ramMemoryProcess.Count; i++)
            {
                bool flag = true;
                for (int j = 0; j < tmp.Count; j++)
                {
                    if (ramMemoryProcess[i].id == tmp[j].id && ramMemoryProcess[i].name == tmp[j].name)
                    {
                        ramMemoryProcess[i].running = true;
                        flag = false;
                        break;
                    }

                }
                if (flag)
                {
                    ramMemoryProcess.RemoveAt(i);
                    i--;
                }
            }
        }

        /// <summary>
        /// Copies the saved list flags onto every live entry that has the same infoForDiff.
        /// </summary>
        private void updateSettingsForProcess()
        {
            for (int i = 0; i < ramMemoryProcessDataBase.Count; i++)
            {
                for (int j = 0; j < ramMemoryProcess.Count; j++)
                {
                    if (ramMemoryProcessDataBase[i].infoForDiff == ramMemoryProcess[j].infoForDiff)
                    {
                        ramMemoryProcess[j].setSettings(ramMemoryProcessDataBase[i].whiteList, ramMemoryProcessDataBase[i].blackList);
                    }
                }
            }
        }

        /// <summary>
        /// With no argument, every running saved entry is put on the white list, and its black list
        /// flag is left as it is. With an item, each saved entry with the same key goes on the
        /// white list and off the black list.
        /// </summary>
        public void setProcessInWhiteList(process item = null)
        {
            ramMemoryProcessDataBase.ForEach((i) =>
            {
                if (i.running && item == null)
                {
                    i.whiteList = true;
                }
                else if (item != null && i.infoForDiff == item.infoForDiff)
                {
                    i.whiteList = true;
                    i.blackList = false;
                }
            });

        }

        /// <summary>
        /// An empty key clears nothing, so entries without a path keep their flags.
        /// </summary>
        public void clearProcessInWhiteOrBlackList(process item)
        {
            ramMemoryProcessDataBase.ForEach((i) =>
            {
                if (item.infoForDiff == i.infoForDiff && item.infoForDiff != "")
                {
                    i.blackList = false;
                    i.whiteList = false;
                }
            });
        }
        /// <summary>
        /// Returns the first saved entry with the same non-empty key, or null.
        /// </summary>
        public process find(process itemForFind)
        {
            foreach (var item in ramMemoryProcessDataBase)
            {
                if (item.infoForDiff == itemForFind.infoForDiff && itemForFind.infoForDiff != "")
                {
                    return item;
                }
            }
            return null;
        }

        public void setProcessInBlackList(process item)
        {
            ramMemoryProcessDataBase.ForEach((i) =>
            {
                if (i.infoForDiff == item.infoForDiff && item.infoForDiff != "")
                {
                    i.whiteList = false;
                    i.blackList = true;
                }
            });
        }

        /// <summary>
        /// The name check guards against an id that now belongs to a different process.
        /// GetProcessById throws when no process has that id, and the failure is logged instead of
        /// thrown.
        /// </summary>
        public void killProcess(int id, string name)
        {
            try
            {
                var item = Process.GetProcessById(id);
                if (item.Id == id && item.ProcessName == name)
                {
                    item.Kill();
                }
            }
            catch
            {
                log.setInLog("Ошибка", "Не удалось завершить процесс " + name, true);
            }
        }
        /// <summary>
        /// Also requires the same main module path and never stops this program itself. A module
        /// read that fails lands in the catch and is logged.
        /// </summary>
        public void killProcess(process item)
        {

            try
            {
                var target = Process.GetProcessById(item.id);
                if (target.Id == item.id && target.ProcessName == item.name && target.MainModule.FileName == item.file && Process.GetCurrentProcess().Id != item.id)
                {
                    target.Kill();
                }
            }
            catch
            {
                log.setInLog("Ошибка", "Не удалось завершить процесс " + item.name + " " + item.file, true);
            }

        }

        public process getAllInfoFromProcess(process tmp)
        {
            foreach (var varItem in ramMemoryProcessDataBase)
            {
                if (tmp.infoForDiff == varItem.infoForDiff && tmp.infoForDiff != "")
                {
                    return varItem;
                }
            }
            return null;
        }
        /// <summary>
        /// Finds the live entry by id and name, then returns the saved entry with the same
        /// non-empty key. The live id and ownerId are copied onto it first, so the caller sees
        /// current values.
        /// </summary>
        public process getProcessFromDB(int id, string name)
        {
            process tmpItem = new process();
            for (int i = 0; i < ramMemoryProcess.Count; i++)
            {
                if (ramMemoryProcess[i].id == id && ramMemoryProcess[i].name == name)
                {
                    tmpItem = ramMemoryProcess[i];
                    break;
                }
            }
            if (tmpItem == null)
            {
                return null;
            }
            else if (tmpItem.infoForDiff == "")
            {
                return null;
            }

            for (int j = 0; j < ramMemoryProcessDataBase.Count; j++)
            {
                if (tmpItem.infoForDiff != "" && ramMemoryProcessDataBase[j].infoForDiff == tmpItem.infoForDiff)
                {
                    ramMemoryProcessDataBase[j].id = id;
                    ramMemoryProcessDataBase[j].ownerId = tmpItem.ownerId;
                    return ramMemoryProcessDataBase[j];
                }
            }
            return null;
        }

        /// <summary>
        /// Both flags set clears both. Black alone goes to the black list, white alone to the white
        /// list, and neither clears both.
        /// </summary>
        public void setSettingsFromProcessForm(process item)
        {
            if (item.blackList && item.whiteList)
            {
                clearProcessInWhiteOrBlackList(item);
            }
            else if (item.blackList)
            {
                setProcessInBlackList(item);
            }
            else if (item.whiteList)
            {
                setProcessInWhiteList(item);
            }
            else
            {
                clearProcessInWhiteOrBlackList(item);
            }
        }

        /// <summary>
        /// Matches on name and hash instead of infoForDiff and removes every match. After
        /// RemoveAt(i), i-- rechecks the entry that moved into slot i.
        /// </summary>
        public void removeInRamMemoryProcessDataBase(process tmp)
        {
            if (tmp == null)
            {
                return;
            }
            try
            {
                for (int i = 0; i < ramMemoryProcessDataBase.Count; i++)
                {
                    if (ramMemoryProcessDataBase[i].name == tmp.name && ramMemoryProcessDataBase[i].hash == tmp.hash)
                    {
                        ramMemoryProcessDataBase.RemoveAt(i);
                        i--;

                    }
                }
            }
            catch (Exception ex)
            {
                log.setInLog("Ошибка", "Exception in removeInRamMemoryProcessDataBase: " + ex.Message, true);
            }
        }
        /// <summary>
        /// Drops this program's own entry and duplicate keys, then writes one line per entry with
        /// seven tab-separated fields: name, file, hash, detection time, length, white list and
        /// black list. The booleans are written as True or False, which Convert.ToBoolean reads
        /// back.
        /// </summary>
        public void setAllProcessToFile()
        {
            removeInRamMemoryProcessDataBase(myProcess);
            // This removes duplicate keys, keeping the earliest entry. An empty key, left by a
            // file that no longer exists, is no duplicate. After RemoveAt(j), j--
            // rechecks the item that moved into slot j.
            for (int i = 0; i < ramMemoryProcessDataBase.Count; i++)
            {
                for (int j = 0; j < ramMemoryProcessDataBase.Count; j++)
                {
                    if (ramMemoryProcessDataBase[i].infoForDiff == ramMemoryProcessDataBase[j].infoForDiff && i != j && ramMemoryProcessDataBase[i].infoForDiff != "")
                    {
                        ramMemoryProcessDataBase.RemoveAt(j);
                        j--;
                    }
                }
            }
            File.WriteAllLines(settings.dbOldProcessPath, ramMemoryProcessDataBase.Select((i) => { return i.name + "\t" + i.file + "\t" + i.hash + "\t" + i.timeDetection + "\t" + i.len + "\t" + i.whiteList + "\t" + i.blackList; }).ToArray());

        }
        /// <summary>
        /// Reads the fields in the same order setAllProcessToFile writes them. Each line becomes a
        /// saved entry with id -1 that is not running. A line with fewer than seven fields, a
        /// non-numeric length or a non-boolean flag throws out of this method.
        /// </summary>
        private void getOldProcessFromFile()
        {
            if (File.Exists(settings.dbOldProcessPath))
            {
                File.ReadAllLines(settings.dbOldProcessPath).All(
                    (i) =>
                    {
                        ramMemoryProcessDataBase.Add(new process(
                            -1,
                            i.Split('\t')[0],
                            i.Split('\t')[1],
                            i.Split('\t')[2],
                            i.Split('\t')[3],
                            Convert.ToInt32(i.Split('\t')[4]),
                            false,
                            Convert.ToBoolean(i.Split('\t')[5]),
                            Convert.ToBoolean(i.Split('\t')[6])
                            ));
                        return true;
                    });
            }

        }

        public void killProcessTree(ref process item)
        {
            // item is stopped with every live entry below it, found through ownerId. Each id is
            // taken once, so a parent id reused by a descendant does not loop.
            List<process> tree = new List<process> { item };
            // tree grows while it is scanned, so every newly added child is scanned in turn. This
            // collects the whole subtree breadth first.
            for (int i = 0; i < tree.Count; i++)
            {
                // A copy is enumerated, so changes the worker makes to ramMemoryProcess meanwhile
                // cannot break the foreach.
                foreach (var varItem in ramMemoryProcess.ToList())
                {
                    if (varItem.ownerId == tree[i].id && !tree.Exists((j) => j.id == varItem.id))
                    {
                        tree.Add(varItem);
                    }
                }
            }
            // Each entry goes through killProcess(process), so this program is never stopped and
            // each failure is logged.
            tree.ForEach((i) => killProcess(i));
        }
        /// <summary>
        /// Returns the parent process id, or -1 when the process is gone, its handle cannot be
        /// opened, or the native call fails.
        /// </summary>
        private int getOwnerId(process item)
        {
            try
            {
                Process process = Process.GetProcessById(item.id);

                PROCESS_BASIC_INFORMATION pbi = new PROCESS_BASIC_INFORMATION();
                int returnLength;
                // process.Handle throws for processes that cannot be opened, which lands in the
                // catch.
                uint status = NtQueryInformationProcess(process.Handle, 0, ref pbi, Marshal.SizeOf(pbi), out returnLength);
                if (status != 0 || returnLength == 0)
                {
                    return -1;
                }

                // InheritedFromUniqueProcessId is the parent's process id, which killProcessTree
                // uses to find the children to stop.
                return Convert.ToInt32(pbi.InheritedFromUniqueProcessId.ToInt64());
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Logs each newly recorded executable, using the notification setting. It then applies the
        /// mode to every live entry with a non-empty key. Both black list modes stop black-listed
        /// entries, and white_list_start_only stops everything not on the white list.
        /// black_list_stop_process_and_stop_new_process also stops entries still marked new that
        /// are not white-listed.
        /// </summary>
        private void processCleaning(ref List<process> newProcess)
        {
            for (int i = 0; i < newProcess.Count; i++)
            {
                log.setInLog("Обнаружен новый процесс!", newProcess[i].name + " " + newProcess[i].file, settings.notificationOfNewProcess);
            }

            for (int j = 0; j < ramMemoryProcess.Count; j++)
            {
                // The two black list modes share this rule, and the mode checked below adds the
                // stop for new entries on top of it.
                if (settings.mode == "black_list_stop_process" || settings.mode == "black_list_stop_process_and_stop_new_process")
                {
                    if (ramMemoryProcess[j].blackList && ramMemoryProcess[j].infoForDiff != "")
                    {
                        killProcess(ramMemoryProcess[j]);
                        log.setInLog("Остановлен процесс!", ramMemoryProcess[j].name + " " + ramMemoryProcess[j].file, true);
                    }
                }
                if (settings.mode == "white_list_start_only")
                {
                    if (!ramMemoryProcess[j].whiteList && ramMemoryProcess[j].infoForDiff != "")
                    {
                        killProcess(ramMemoryProcess[j]);
                        log.setInLog("Остановлен процесс!", ramMemoryProcess[j].name + " " + ramMemoryProcess[j].file, true);
                    }
                }
                if (settings.mode == "black_list_stop_process_and_stop_new_process")
                {
                    if (ramMemoryProcess[j].newItem && ramMemoryProcess[j].infoForDiff != "" && !ramMemoryProcess[j].whiteList)
                    {
                        killProcess(ramMemoryProcess[j]);
                        log.setInLog("Остановлен процесс!", ramMemoryProcess[j].name + " " + ramMemoryProcess[j].file, true);
                    }
                }
            }
        }

        /// <summary>
        /// Acts only in mode black_list_stop_process, where it does nothing for other modes. It
        /// first stops the black-listed processes that are online and then logs the new ones.
        /// </summary>
        public void processCleaning(List<process> newProcess, List<process> processOnline)
        {
            Action newProcessLambda = new Action(
                () =>
                {
                    newProcess.ForEach((i) =>
                    {
                        log.setInLog("Обнаружен новый процесс!", i.name + " " + i.file, settings.notificationOfNewProcess);
                    });
                });
            Action stopProcessLambda = new Action(() =>
            {
                processOnline.ForEach((i) =>
                {
                    if (i.blackList)
                    {
                        killProcess(i);
                        log.setInLog("Остановлен процесс!", i.name + " " + i.file, true);
                    }
                });
            });

            if (settings.mode == "black_list_stop_process")
            {
                stopProcessLambda();
                newProcessLambda();
            }
        }
    }





    /// <summary>
    /// Holds the rows shown in the process table and keeps them in step with the manager's lists by
    /// position.
    /// </summary>
    public class processVisualizationTable
    {
        public List<templateTable> list;
        mainForm form;
        public processVisualizationTable(mainForm _form)
        {
            list = new List<templateTable>();
            form = _form;
        }
        /// <summary>
        /// Aligns rows with arr by index and replaces a row only when its id or name differs, then
        /// trims any extra rows at the end.
        /// </summary>
        public void setCollection(List<simpleProcess> arr)
        {
            for (int i = 0; i < arr.Count; i++)
            {
                if (list.Count - 1 < i)
                {
                    list.Add(new templateTable(arr[i].id, arr[i].name));
                }
                else
                {
                    if (list[i].id != arr[i].id || list[i].name != arr[i].name)
                    {
                        list[i] = (new templateTable(arr[i].id, arr[i].name));
                    }
                }
            }
            if (list.Count > arr.Count)
            {
                list.RemoveRange(arr.Count, list.Count - arr.Count);
            }
        }
        /// <summary>
        /// Same alignment as above. A row with the same id and name only has its newItem flag
        /// updated, so the row object is kept.
        /// </summary>
        public void setCollection(List<process> arr)
        {
            for (int i = 0; i < arr.Count; i++)
            {
                if (list.Count - 1 < i)
                {
                    list.Add(new templateTable(arr[i].id, arr[i].name, arr[i].newItem));
                }
                else
                {
                    if (list[i].id != arr[i].id || list[i].name != arr[i].name)
                    {
                        list[i] = (new templateTable(arr[i].id, arr[i].name, arr[i].newItem));
                    }
                    else if (list[i].id == arr[i].id && list[i].name == arr[i].name && list[i].newItem != arr[i].newItem)
                    {
                        list[i].newItem = arr[i].newItem;
                    }
                }
            }
            if (list.Count > arr.Count)
            {
                list.RemoveRange(arr.Count, list.Count - arr.Count);
            }
        }

        /// <summary>
        /// Orders the list field by name and ignores the argument. getList passes that same field.
        /// </summary>
        List<templateTable> sortByABC(List<templateTable> arr)
        {
            return list.OrderBy((item) => { return item.name; }).ToList();
        }
        /// <summary>
        /// Keeps the names that begin with the trimmed search text, comparing case-sensitively. The
        /// placeholder text or an empty box returns arr unfiltered.
        /// </summary>
        List<templateTable> likeByName(List<templateTable> arr)
        {
            if (form.textBox1.Text.Trim() != "Поиск" && form.textBox1.Text.Trim() != "")
            {
                return arr.Where((i) =>
                {
                    if (i.name.IndexOf(form.textBox1.Text.Trim()) != 0)
                    {
                        return false;
                    }
                    return true;
                }).ToList();
            }
            else if (form.textBox1.Text.Trim() == "" && !form.textBox1.IsFocused)
            {
                // An empty box that is not focused gets its placeholder back. The box is changed
                // through the form's Dispatcher, not set directly.
                form.Dispatcher.BeginInvoke(new Action(() =>
                {
                    form.textBox1.Text = "Поиск";
                }));
            }
            return arr;
        }
        /// <summary>
        /// Returns a new sorted and filtered list, so callers can change it without touching list.
        /// </summary>
        public List<templateTable> getList()
        {
            return likeByName(sortByABC(list));
        }
    }

    /// <summary>
    /// Process-wide options. They hold the defaults shown until loadSettingsFromFile replaces them.
    /// </summary>
    public static class settings
    {
        public static int dayDiff = 5;
        public static int speedUpdateProcessInSec = 1;
        public static string dbOldProcessPath = "dbOldProcess.txt";
        public static bool notificationOfNewProcess = false;
        public static int intervalNotificationOfNewProcess = 0;
        /// <summary>
        /// processCleaning compares this value with the mode names it knows. Any other value stops
        /// nothing.
        /// </summary>
        public static string mode = "black_list_stop_process";
        public static string pathToLogFile = "log.txt";
        public static Boolean Id = false;
        public static Boolean Hash = false;
        public static Boolean FileColume = false;
        public static Boolean OwnerId = false;

        /// <summary>
        /// Writes one line per option as the key, a tab and the value. These are the keys that
        /// loadSettingsFromFile reads back.
        /// </summary>
        public static void saveSettingsInFile()
        {
            List<String> tmp = new List<string>();
            tmp.Add("dayDiff" + "\t" + dayDiff);
            tmp.Add("speedUpdateProcessInSec" + "\t" + speedUpdateProcessInSec);
            tmp.Add("dbOldProcessPath" + "\t" + dbOldProcessPath);
            tmp.Add("Id" + "\t" + Id);
            tmp.Add("Hash" + "\t" + Hash);
            tmp.Add("FileColume" + "\t" + FileColume);
            tmp.Add("OwnerId" + "\t" + OwnerId);
            tmp.Add("mode" + "\t" + mode);
            tmp.Add("notificationOfNewProcess" + "\t" + notificationOfNewProcess);
            File.WriteAllLines("settings.ini", tmp.ToArray());
        }

        /// <summary>
        /// Lines with an unknown key are ignored, and a missing file keeps all defaults. A known
        /// key without a tab, or with a value that does not convert, throws out of this method.
        /// </summary>
        public static void loadSettingsFromFile()
        {
            if (File.Exists("settings.ini"))
            {
                File.ReadAllLines("settings.ini").ToList().ForEach((i) =>
                {
                    switch (i.Split('\t')[0])
                    {
                        case "dayDiff":
                            dayDiff = Convert.ToInt32(i.Split('\t')[1]);
                            break;
                        case "speedUpdateProcessInSec":
                            speedUpdateProcessInSec = Convert.ToInt32(i.Split('\t')[1]);
                            break;
                        case "dbOldProcessPath":
                            dbOldProcessPath = (i.Split('\t')[1]);
                            break;
                        case "Id":
                            Id = Convert.ToBoolean(i.Split('\t')[1]);
                            break;
                        case "Hash":
                            Hash = Convert.ToBoolean(i.Split('\t')[1]);
                            break;
                        case "FileColume":
                            FileColume = Convert.ToBoolean(i.Split('\t')[1]);
                            break;
                        case "OwnerId":
                            OwnerId = Convert.ToBoolean(i.Split('\t')[1]);
                            break;
                        case "mode":
                            mode = (i.Split('\t')[1]);
                            break;
                        case "notificationOfNewProcess":
                            notificationOfNewProcess = Convert.ToBoolean(i.Split('\t')[1]);
                            break;
                        default:
                            break;
                    }
                });
            }


        }
    }

}
