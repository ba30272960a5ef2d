using System.Windows;
using WeldaTor.ViewModel;

namespace WeldaTor
{
    /// <summary>
    /// The main window: binds a new MainViewModel and starts its page-load work once loaded.
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainViewModel _viewModel = new MainViewModel();

        public MainWindow()
        {
            InitializeComponent();
            DataContext = _viewModel;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel.PageLoadWorker.RunWorkerAsync();
        }
    }
}
