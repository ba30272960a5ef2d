using System.Windows;
using RenriRix.Updates;
using WeldaTor.AutoUpdate;

namespace WeldaTor
{
    /// <summary>
    /// The program's start: opens MainWindow and sets the update service going for the program's
    /// life.
    /// </summary>
    public partial class App : Application
    {
        private UpdateService? _updateService;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            _updateService = new UpdateService(new RenriRixUpdateChannel("WeldaTor"));
            _updateService.RegisterUpdateChecker(new OnLaunchUpdateChecker());
            _updateService.RegisterUpdateChecker(new NetworkAvailableUpdateChecker());
            _updateService.RegisterUpdateChecker(new AutoUpdateChecker());
        }
    }
}
