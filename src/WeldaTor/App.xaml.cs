using System.Windows;

namespace WeldaTor
{
    /// <summary>
    /// The program's start: opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
