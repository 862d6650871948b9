/*
 * Backs the dashboard page. It rebuilds the connector list from the automation service, keeps one
 * selection, and runs connect or disconnect under a busy flag that disables all three commands
 * meanwhile. Selecting the "SecsGem" connector while the page is active queues a navigation of
 * "AutomationConnectorRegion" to the SECS/GEM route. Because KeepAlive is true, one instance
 * outlives navigating away and reselects the saved connector on each return.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Plugin.Platform.Automation.Cfg;
using Plugin.Platform.Automation.Services;
using Prism.Ioc;
using Prism.Navigation.Regions;
using SDM.UI.Foundation.Mvvm;
using SDM.Core.Abstractions;
using SDM.UI.Foundation.Localization;

namespace Plugin.Platform.Automation.ViewModels;

/// <summary>
/// 自动化 Dashboard 页面 ViewModel：展示连接器列表并提供连接 / 断开操作。
/// </summary>
public sealed class AutomationDashboardViewModel : ObservableObject, INavigationAware, IRegionAware, IRegionMemberLifetime
{
    private const string SecsGemRoute = "Automation.SecsGem";

    private readonly IAutomationService _automationService;
    private readonly IRegionManager _regionManager;
    private readonly AutomationProviderSettingsService _settingsService;
    /// <summary>
    /// Captured from the constructing thread so that queued navigation runs back on that thread.
    /// </summary>
    private readonly System.Windows.Threading.Dispatcher _dispatcher;
    private readonly RelayCommand _refreshCommand;
    private readonly RelayCommand _connectCommand;
    private readonly RelayCommand _disconnectCommand;
    private AutomationConnectorItemViewModel _selectedConnector;
    private bool _isBusy;
    /// <summary>
    /// True only between OnNavigatedTo and OnNavigatedFrom; it gates the SECS/GEM sub-navigation.
    /// </summary>
    private bool _isNavigationActive;
    private string _statusText = Loc.T("Automation.StatusReady", "就绪");

    public AutomationDashboardViewModel(
        IAutomationService automationService,
        IRegionManager regionManager,
        AutomationProviderSettingsService settingsService)
    {
        _automationService = automationService ?? throw new ArgumentNullException(nameof(automationService));
        _regionManager = regionManager ?? throw new ArgumentNullException(nameof(regionManager));
        _settingsService = settingsService ?? throw new ArgumentNullException(nameof(settingsService));
        _dispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;
        Connectors = new ObservableCollection<AutomationConnectorItemViewModel>();

        _refreshCommand = new RelayCommand(_ => RefreshConnectors(), _ => !IsBusy);
        // Connect needs a selected, disconnected connector and no running operation; disconnect
        // mirrors this with a connected one.
        _connectCommand = new RelayCommand(async _ => await ConnectSelectedAsync(), _ => SelectedConnector is not null && !SelectedConnector.IsConnected && !IsBusy);
        _disconnectCommand = new RelayCommand(async _ => await DisconnectSelectedAsync(), _ => SelectedConnector is not null && SelectedConnector.IsConnected && !IsBusy);

        RefreshCommand = _refreshCommand;
        ConnectCommand = _connectCommand;
        DisconnectCommand = _disconnectCommand;

        // Navigation is not yet active here, so this first fill does not trigger sub-navigation.
        RefreshConnectors();
    }

    public ObservableCollection<AutomationConnectorItemViewModel> Connectors { get; }

    public AutomationConnectorItemViewModel SelectedConnector
    {
        get => _selectedConnector;
        set
        {
            // SetProperty reports a change by reference, and each refresh builds new item objects.
            // Reselecting the same id after a refresh therefore still counts as a change and
            // re-runs these steps.
            if (SetProperty(ref _selectedConnector, value))
            {
                UpdateStatusText();
                RaiseCommandStates();
                ScheduleConnectorNavigation(value?.ConnectorId);
            }
        }
    }

    public bool HasConnectors => Connectors.Count > 0;

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            if (SetProperty(ref _isBusy, value))
            {
                RaiseCommandStates();
            }
        }
    }

    /// <summary>空状态提示文本，供 View Binding 使用</summary>
    public string EmptyHintText => Loc.T("Automation.EmptyHint", "当前没有已注册的自动化连接器，请安装并启用 Automation 子插件。");

    public string StatusText
    {
        get => _statusText;
        private set => SetProperty(ref _statusText, value);
    }

    public ICommand RefreshCommand { get; }

    public ICommand ConnectCommand { get; }

    public ICommand DisconnectCommand { get; }

    public bool KeepAlive => true;

    public void OnNavigatedTo(NavigationContext navigationContext)
    {
        _isNavigationActive = true;
        // The saved id takes priority over the current selection, so returning to the page
        // reselects the configured connector when it is in the list.
        RefreshConnectors(_settingsService.SelectedConnectorId);
    }

    public bool IsNavigationTarget(NavigationContext navigationContext)
    {
        return true;
    }

    public void OnNavigatedFrom(NavigationContext navigationContext)
    {
        _isNavigationActive = false;
    }

    private void RefreshConnectors(string connectorId = null)
    {
        var previousSelection = connectorId ?? SelectedConnector?.ConnectorId;
        // Every refresh builds fresh item view models, so each item's connected flag is re-read
        // from its connector.
        var items = _automationService.Connectors
            .Select(connector => new AutomationConnectorItemViewModel(connector))
            .OrderBy(item => item.DisplayName)
            .ToList();

        Connectors.Clear();

        foreach (var item in items)
        {
            Connectors.Add(item);
        }

        OnPropertyChanged(nameof(HasConnectors));
        // Example: with the saved id "SecsGem" and items "SecsGem" and "X", "SecsGem" is selected.
        // If the id matches no item, the first item by display name is taken. With no items, the
        // selection becomes null.
        SelectedConnector = Connectors.FirstOrDefault(x => x.ConnectorId == previousSelection)
            ?? Connectors.FirstOrDefault();
        // Called again because the setter only updates status and commands when the selection
        // object actually changes.
        UpdateStatusText();
        RaiseCommandStates();
    }

    private void ScheduleConnectorNavigation(string connectorId)
    {
        // The comparison is ordinal, so unlike the item's type label, an id with different casing
        // does not navigate.
        if (!_isNavigationActive ||
            !string.Equals(connectorId, AutomationConnectorIds.SecsGem, StringComparison.Ordinal))
        {
            return;
        }

        // Loaded priority defers the request until pending layout work has run, which gives the
        // view's region a chance to exist. The flag and the region are checked again because
        // either may change before the callback runs.
        _dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Loaded,
            new Action(() =>
            {
                if (!_isNavigationActive ||
                    !_regionManager.Regions.Any(region => string.Equals(
                        region.Name,
                        "AutomationConnectorRegion",
                        StringComparison.Ordinal)))
                {
                    return;
                }

                _regionManager.RequestNavigate("AutomationConnectorRegion", SecsGemRoute);
            }));
    }

    private async Task ConnectSelectedAsync()
    {
        if (SelectedConnector is null)
        {
            return;
        }

        // The success message is formatted before the operation starts, using the name of the
        // connector selected at that moment.
        await ExecuteAsync(async () =>
        {
            await SelectedConnector.Connector.ConnectAsync();
            SelectedConnector.RefreshState();
            UpdateStatusText();
        }, string.Format(Loc.T("Automation.ConnectorConnectedFormat", "{0} 已连接"), SelectedConnector.DisplayName));
    }

    private async Task DisconnectSelectedAsync()
    {
        if (SelectedConnector is null)
        {
            return;
        }

        await ExecuteAsync(async () =>
        {
            await SelectedConnector.Connector.DisconnectAsync();
            SelectedConnector.RefreshState();
            UpdateStatusText();
        }, string.Format(Loc.T("Automation.ConnectorDisconnectedFormat", "{0} 已断开"), SelectedConnector.DisplayName));
    }

    private async Task ExecuteAsync(Func<Task> action, string successMessage)
    {
        // Setting IsBusy raises command states, so all three buttons stay disabled until the
        // finally block clears it.
        IsBusy = true;
        var preserveStatusText = false;

        try
        {
            await action();
            StatusText = successMessage;
            preserveStatusText = true;
        }
        catch (Exception ex)
        {
            // The exception becomes the status message and is not rethrown to the command.
            StatusText = string.Format(Loc.T("Automation.OperationFailedFormat", "操作失败：{0}"), ex.Message);
            preserveStatusText = true;
        }
        finally
        {
            IsBusy = false;
            // Every item is re-read, not just the selected one. The preserve flag keeps the
            // success or error text from being replaced by the selection summary.
            RefreshConnectorStates(preserveStatusText);
        }
    }

    private void RefreshConnectorStates(bool preserveStatusText = false)
    {
        foreach (var item in Connectors)
        {
            item.RefreshState();
        }

        if (!preserveStatusText)
        {
            UpdateStatusText();
        }

        RaiseCommandStates();
    }

    private void UpdateStatusText()
    {
        // Example: with three connectors and none selected, the loaded-count text shows 3; with
        // one selected, its name and connection status are shown.
        if (!HasConnectors)
        {
            StatusText = Loc.T("Automation.NoConnectorsStatus", "暂无自动化连接器");
            return;
        }

        if (SelectedConnector is null)
        {
            StatusText = string.Format(Loc.T("Automation.ConnectorsLoadedFormat", "已加载 {0} 个连接器"), Connectors.Count);
            return;
        }

        StatusText = string.Format(Loc.T("Automation.CurrentConnectorFormat", "当前连接器：{0}（{1}）"), SelectedConnector.DisplayName, SelectedConnector.StatusText);
    }

    private void RaiseCommandStates()
    {
        _refreshCommand.RaiseCanExecuteChanged();
        _connectCommand.RaiseCanExecuteChanged();
        _disconnectCommand.RaiseCanExecuteChanged();
    }
}
