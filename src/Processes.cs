/*
 * Keeps a record for one process: its id, name, executable path, MD5 hash, file length, list flags
 * and detection time. The constructor and setInfo fill the same fields in the same order.
 * setPathToFile calls setHash only when the file exists, and setHash then builds the comparison
 * strings through setInfoForDiff. updateFlagNewItem works out newItem from how old the detection
 * is and from the whitelist flag. simpleProcess only pairs an id with a name.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Windows;

namespace Process_Monitor
{
    // Класс информации о процессах
    public class process
    {
        public int ownerId = -1;
        public int id = -1;
        public string name = "";
        public string file = "";
        public string hash = "";
        public long len = -1;
        public string description = "";
        public bool newItem = true;

        public bool whiteList;
        public bool blackList;
        public bool running;
        public DateTime timeDetection;
        public bool myProcess;

        public string infoForDiff = "";
        public string infoForDiff_id = "";

        public process(int _id, string _name, string _file = "", string _hash = "", string _datetime = "",
         int _len = -1, bool _running = true, bool _whiteList = false, bool _blackList = false)
        {
            // An empty date string means the process was detected now; any other string goes
            // through Convert.ToDateTime, which throws if it cannot parse the text.
            timeDetection = _datetime.Length == 0 ? DateTime.Now : Convert.ToDateTime(_datetime);
            id = _id;
            name = _name;
            // len is set before setPathToFile, so the real length of an existing file replaces the
            // value passed in.
            len = _len;
            setPathToFile(_file);
            // This runs after setPathToFile, so a non-empty hash that is passed in overrides the
            // computed one. An empty one keeps the computed hash, or "" if the file was missing.
            hash = _hash.Length == 0 ? hash : _hash;
            running = _running;
            whiteList = _whiteList;
            blackList = _blackList;

        }
        public process() { }

        /// <summary>
        /// Fills an existing object exactly as the constructor does, with the same defaults.
        /// </summary>
        public void setInfo(int _id, string _name, string _file = "", string _hash = "", string _datetime = "",
         int _len = -1, bool _running = true, bool _whiteList = false, bool _blackList = false)
        {
            timeDetection = _datetime.Length == 0 ? DateTime.Now : Convert.ToDateTime(_datetime);
            id = _id;
            name = _name;
            len = _len;
            setPathToFile(_file);
            hash = _hash.Length == 0 ? hash : _hash;
            running = _running;
            whiteList = _whiteList;
            blackList = _blackList;
        }
        public void setPathToFile(string _file)
        {          
            // A path of a missing file is kept, but hash, len and infoForDiff are not computed.
            if (_file == "")
                return;
            file = _file;
            if (!File.Exists(file))
                return;

            setHash();
        }
        /// <summary>
        /// файл хэш записывается в строку сразу
        /// </summary>
        public void setHash()
        {
            hash = checkMD5(file);
            len = new FileInfo(file).Length;
            setInfoForDiff();
        }
        public void setInfoForDiff()
        {
            // The parts are joined with no separators. For example, name "a.exe", file "C:\a.exe",
            // hash h and len 10 give "a.exeC:\a.exeh10"; infoForDiff_id adds " 7" for id 7.
            infoForDiff = name + file + hash + len;
            infoForDiff_id = name + file + hash + len + " " + id;
        }
        public void updateFlagNewItem()
        {
            // A TimeSpan's Days count drops any part of a day, so a detection 1 day and 23 hours
            // ago counts as 1 day. A whitelisted process is never marked new.
            newItem = (DateTime.Now - timeDetection).Days <= settings.dayDiff && !whiteList;
        }
        string checkMD5(string filename)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(filename))
            {
                // BitConverter gives dash-separated uppercase pairs; removing the dashes and
                // lowercasing leaves 32 lowercase hex characters.
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// Only the flags change here; newItem stays as it was until updateFlagNewItem runs again.
        /// </summary>
        public void setSettings(bool _whiteList, bool _blackList)
        {
            whiteList = _whiteList;
            blackList = _blackList;
        }



    }

    public struct simpleProcess
    {

        public int id;
        public string name;
        public simpleProcess(int _id, string _name)
        {
            id = _id;
            name = _name;
        }
    }
}
