/*
 * Drives the main window's domain picker: it fetches domains from an API service, filters them by
 * search text, and lets the user select one and open it in a browser. The chosen domain's URL is
 * stored through RegistryService. On load, a stored URL that matches a fetched domain is selected
 * again and locks the picker. Property setters chain the UI state: selection feeds HasSelection,
 * which refreshes both commands and the badge, while search text feeds the filter and the
 * empty-list and watermark flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using WeldaTor.Common.Services;
using WeldaTor.Helpers;
using RemoteMonitorAi.Common.Entities;
using RemoteMonitorAi.Common.Services;

namespace WeldaTor.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        private List<DomainItem> _allDomains;
        private DomainItem _selectedDomain;
        private bool _hasSelection;
        private bool _isListEmpty;
        private string _searchText = string.Empty;
        /// <summary>
        /// Starts true to match the empty initial search text.
        /// </summary>
        private bool _isSearchEmpty = true;
        /// <summary>
        /// False while a restored domain locks the picker, and SwitchDomainCommand unlocks it.
        /// </summary>
        private bool _isSelectionEnabled = true;
        private string _activeDomainName = string.Empty;
        private readonly DomainApiService _apiService = new DomainApiService();

        public MainViewModel()
        {
            // Set only here, so DoWork starts the guardian whenever the worker runs.
            IsProduction = true;
            PageLoadWorker = new BackgroundWorker();
            PageLoadWorker.DoWork += PageLoadWorker_DoWork;
            PageLoadWorker.RunWorkerCompleted += PageLoadWorker_RunWorkerCompleted;

            Title = "WeldaTor";
            AppVersion = "1.0.0.001";

            FilteredDomains = new ObservableCollection<DomainItem>();

            LaunchCommand = new RelayCommand(
                execute: ExecuteLaunch,
                canExecute: () => HasSelection);

            // Executable while a domain is selected or while the picker is locked, so a restored
            // choice can be switched away from.
            SwitchDomainCommand = new RelayCommand(
                execute: ExecuteSwitchDomain,
                canExecute: () => HasSelection || IsSelectionEnabled == false);

            // Fire-and-forget load; LoadDomainsAsync shows a message when the service fails, and
            // the list stays empty.
            _ = LoadDomainsAsync();
        }

        GuardianProcessController guardianProcessController = new GuardianProcessController();

        public ObservableCollection<DomainItem> FilteredDomains { get; }

        public BackgroundWorker PageLoadWorker { get; }

        public bool IsProduction { get; }

        public string Title { get; }

        public string AppVersion { get; }

        public string SearchText
        {
            get => _searchText;
            set
            {
                // When SetProperty reports a change, the watermark flag and the filtered list are
                // refreshed.
                if (SetProperty(ref _searchText, value))
                {
                    IsSearchEmpty = string.IsNullOrEmpty(value);
                    ApplyFilter();
                }
            }
        }

        public DomainItem SelectedDomain
        {
            get => _selectedDomain;
            set
            {
                if (SetProperty(ref _selectedDomain, value))
                    OnSelectionChanged(value);
            }
        }

        public bool HasSelection
        {
            get => _hasSelection;
            private set
            {
                if (SetProperty(ref _hasSelection, value))
                {
                    // Both commands depend on HasSelection, so the UI must be told to query them
                    // again.
                    LaunchCommand.RaiseCanExecuteChanged();

                    SwitchDomainCommand.RaiseCanExecuteChanged();
                    OnPropertyChanged(nameof(BadgeVisibility));
                }
            }
        }

        public bool IsSearchEmpty
        {
            get => _isSearchEmpty;
            private set
            {
                if (SetProperty(ref _isSearchEmpty, value))
                    OnPropertyChanged(nameof(WatermarkVisibility));
            }
        }

        public bool IsListEmpty
        {
            get => _isListEmpty;
            private set
            {
                if (SetProperty(ref _isListEmpty, value))
                    OnPropertyChanged(nameof(EmptyStateVisibility));
            }
        }

        public string ActiveDomainName
        {
            get => _activeDomainName;
            private set => SetProperty(ref _activeDomainName, value);
        }
        public bool IsSelectionEnabled
        {
            get => _isSelectionEnabled;
            private set
            {
                if (SetProperty(ref _isSelectionEnabled, value))
                {
                    // Only SwitchDomainCommand reads this flag.
                    SwitchDomainCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public Visibility WatermarkVisibility =>
            IsSearchEmpty ? Visibility.Visible : Visibility.Collapsed;

        public Visibility BadgeVisibility =>
            HasSelection ? Visibility.Visible : Visibility.Collapsed;

        public Visibility EmptyStateVisibility =>
            IsListEmpty ? Visibility.Visible : Visibility.Collapsed;

        public RelayCommand LaunchCommand { get; }

        public RelayCommand SwitchDomainCommand { get; }

        private void ExecuteLaunch()
        {
            if (_selectedDomain == null) return;
            // A null or empty LoginUrl falls back to the plain Url.
            string urlToLaunch = string.IsNullOrEmpty(_selectedDomain.LoginUrl) ? _selectedDomain.Url : _selectedDomain.LoginUrl;
            OpenInBrowser(urlToLaunch);
        }

        private void ExecuteSwitchDomain()
        {
            // Clears the stored choice first, so a later load will not restore the domain and lock
            // the picker again.
            RegistryService.ClearSelectedDomain();
            IsSelectionEnabled = true;
            // A null selection clears HasSelection and ActiveDomainName and saves nothing.
            SelectedDomain = null;
            // An empty search refills the list with every domain.
            SearchText = string.Empty;

            SwitchRequested?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler SwitchRequested;

        private void OnSelectionChanged(DomainItem domain)
        {
            // Only a non-null domain is saved, so clearing the selection keeps the stored URL.
            HasSelection = domain != null;
            ActiveDomainName = domain != null ? domain.DisplayName : string.Empty;

            if (domain != null)
                RegistryService.SaveSelectedDomain(domain.Url);
        }

        private void ApplyFilter()
        {
            FilteredDomains.Clear();

            if (_allDomains == null)
                return;

            // Matching is a case-insensitive substring test on DisplayName or Url with a trimmed
            // query, so " lab " matches "Lab Portal", and a whitespace-only query shows every
            // domain.
            string query = _searchText.Trim();

            var results = string.IsNullOrWhiteSpace(query)
                ? _allDomains
                : _allDomains.Where(d =>
            (d.DisplayName != null && d.DisplayName.ToLower().Contains(query.ToLower())) ||
            (d.Url != null && d.Url.ToLower().Contains(query.ToLower())));

            foreach (DomainItem item in results)
                FilteredDomains.Add(item);

            // Set after the refill, so the empty-state panel reflects the filtered list rather
            // than the full one.
            IsListEmpty = FilteredDomains.Count == 0;

            if (_selectedDomain != null && FilteredDomains.Contains(_selectedDomain))
                SelectedDomain = _selectedDomain;
        }

        private void RestoreSavedDomain()
        {
            string savedUrl = RegistryService.LoadSelectedDomain();

            if (string.IsNullOrWhiteSpace(savedUrl))
            {
                IsSelectionEnabled = true;
                return;
            }

            // URLs are compared ordinally while ignoring case, so a stored URL that differs only
            // in letter case still matches.
            DomainItem matchedDomain = _allDomains.FirstOrDefault(d =>
                string.Equals(d.Url, savedUrl, StringComparison.OrdinalIgnoreCase));

            if (matchedDomain != null)
            {
                // Selecting saves the same URL again through OnSelectionChanged, and then the
                // picker locks.
                SelectedDomain = matchedDomain;
                IsSelectionEnabled = false;
            }
            else
            {
                // A stored URL with no matching domain leaves the picker unlocked.
                IsSelectionEnabled = true;
            }
        }

        private static void OpenInBrowser(string url)
        {
            try
            {
                // Shell execute hands the URL to the system's default handler.
                Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to open browser:\n" + ex.Message,
                    "Launch Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private async Task LoadDomainsAsync()
        {
            try
            {
                _allDomains = await _apiService.GetDomainsAsync();

                if (_allDomains.Any())
                {
                    FilteredDomains.Clear();
                    foreach (var item in _allDomains)
                    {
                        FilteredDomains.Add(item);
                    }
                }
                // ApplyFilter clears and refills the list from _allDomains, applying any search
                // typed during the load and setting IsListEmpty.
                ApplyFilter();                
                // Must run after _allDomains is assigned, because it reads that list without a
                // null check.
                RestoreSavedDomain();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to load domains:\n" + ex.Message,
                    "Load Failed", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void PageLoadWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            
        }

        private void PageLoadWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker's background thread.
            if (IsProduction)
            {
                guardianProcessController.Start();
            }
        }
    }
}
