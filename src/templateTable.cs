/*
 * Plain row objects for the two grids: the main window finds a process row again after a refresh
 * by matching id together with name, and templateTableForLog holds three display strings for the
 * log grid.
 */
namespace Process_Monitor
{
    // Строка таблицы процессов
    public class templateTable
    {
        public int id { get; set; }
        public string name { get; set; }
        public bool newItem { get; set; }

        /// <summary>
        /// newItem is false when the caller leaves it out.
        /// </summary>
        public templateTable(int _id, string _name, bool _newItem = false)
        {
            id = _id;
            name = _name;
            newItem = _newItem;
        }
    }

    // Строка таблицы логов
    public class templateTableForLog
    {
        public string time { get; set; }
        public string action { get; set; }
        public string msg { get; set; }

        public templateTableForLog(string _time, string _action, string _msg)
        {
            time = _time;
            action = _action;
            msg = _msg;
        }
    }
}
