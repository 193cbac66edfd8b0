using System.Windows;

namespace Process_Monitor
{
    public partial class App : Application
    {
    }
}
