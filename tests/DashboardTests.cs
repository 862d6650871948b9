/*
 * Tests the automation dashboard view model the way the host opens it. Each test loads the plug-in
 * through Host.Load, which saves the connector id SecsGem by default. It then hands in connectors
 * and opens the dashboard with OpenDashboard, which resolves it and calls OnNavigatedTo. The
 * assertions check the listed connectors, the selection, the status text and whether each command
 * can run. The sub-page tests also add a region and a page for the SECS/GEM connector, then pump
 * the WPF dispatcher with Host.RunDispatcher, since the page is expected only after queued
 * dispatcher work has run.
 */
using Prism.Ioc;
using Prism.Navigation.Regions;
using SDM.Core.Abstractions;
using Stubs.Devices;
using Xunit;

namespace Plugin.Platform.Automation.Tests;

public class DashboardTests
{
    /// <summary>
    /// An empty type, used only as the view registered for the SECS/GEM page so that a test can
    /// recognise it by type in region.ActivePage.View.
    /// </summary>
    private sealed class SecsGemPage;

    /// <summary>Connects half-way, then fails; records what the dashboard allowed meanwhile.</summary>
    private sealed class FailingConnector(Action whileConnecting) : IAutomationConnector
    {
        public string ConnectorId => "SecsGem";

        public string DisplayName => "故障设备";

        public bool IsConnected { get; private set; }

        public Task ConnectAsync()
        {
            // Marks itself connected before failing, so the test can check that the dashboard
            // rereads this state after the error instead of keeping what it showed before.
            IsConnected = true;
            // Runs while the connect is still under way, which is when the test samples IsBusy and
            // the three commands.
            whileConnecting();
            // Thrown straight from ConnectAsync rather than as a faulted task; its message is the
            // one the test expects after the failure prefix in the status text.
            throw new InvalidOperationException("设备无响应");
        }

        public Task DisconnectAsync() => Task.CompletedTask;
    }

    /// <summary>The region and page that the SECS/GEM plug-in would bring.</summary>
    private static Region AddSecsGemRegion(Container container)
    {
        // Uses object as the view model, so the region manager resolves a plain object; it is no
        // INavigationAware, so no navigation callbacks run on it.
        container.RegisterForNavigation<SecsGemPage, object>("Automation.SecsGem");
        // RequestNavigate looks regions up by exact name and does nothing when none matches, so
        // this name is what the sub-page tests depend on.
        var region = new Region("AutomationConnectorRegion");
        // Program.Load registered one RegionManager instance, so this is the same manager that
        // navigation uses.
        container.Resolve<IRegionManager>().Regions.Add(region);
        return region;
    }

    [Fact]
    public void Opening_lists_connectors_by_name_and_selects_the_saved_one()
    {
        var container = Host.Load();
        container.Register(new StandInConnector(), Host.Other(), Host.Other("secsgem", "B 设备"));

        var dashboard = container.OpenDashboard();

        // Registration order was SECS/GEM 设备, A 设备, B 设备, but the expected order is by name. The
        // lowercase secsgem id still gets the SECS/GEM label, while the unknown Other id gets the
        // generic Automation label.
        Assert.Equal(
            [("A 设备", "Automation", "自动化连接器", "未连接"), ("B 设备", "SECS/GEM", "内置 SECS/GEM 设备自动化连接器。", "未连接"), ("SECS/GEM 设备", "SECS/GEM", "内置 SECS/GEM 设备自动化连接器。", "未连接")],
            dashboard.Connectors.Select(c => (c.DisplayName, c.ConnectorTypeLabel, c.Description, c.StatusText)));
        // Two connectors carry the id in different case; the selected one is the one whose id
        // equals the saved SecsGem exactly.
        Assert.Equal("SecsGem", dashboard.SelectedConnector.ConnectorId);
        Assert.Equal("当前连接器：SECS/GEM 设备（未连接）", dashboard.StatusText);
    }

    [Fact]
    public void Without_connectors_nothing_is_selected_and_the_status_says_so()
    {
        var dashboard = Host.Load().OpenDashboard();

        Assert.False(dashboard.HasConnectors);
        Assert.Null(dashboard.SelectedConnector);
        Assert.Equal("暂无自动化连接器", dashboard.StatusText);
        Assert.False(dashboard.ConnectCommand.CanExecute(null));
    }

    [Fact]
    public void Navigation_selects_the_saved_connector_else_the_first()
    {
        var container = Host.Load();
        container.Register(new StandInConnector(), Host.Other());
        var dashboard = container.OpenDashboard();
        // Picks Other (A 设备, first by name) by hand, so the next navigation visibly moves the
        // selection back.
        dashboard.SelectedConnector = dashboard.Connectors[0];

        dashboard.OnNavigatedTo(new NavigationContext());
        Assert.Equal("SecsGem", dashboard.SelectedConnector.ConnectorId);

        var withoutSaved = Host.Load();
        // Neither id is the saved one. Z 设备 is registered first, but Other (A 设备) comes first by
        // name and is expected to be selected.
        withoutSaved.Register(Host.Other("Z", "Z 设备"), Host.Other());
        Assert.Equal("Other", withoutSaved.OpenDashboard().SelectedConnector.ConnectorId);
    }

    [Fact]
    public void Refresh_shows_new_connectors_and_keeps_the_selection()
    {
        var container = Host.Load();
        var service = container.Register(new StandInConnector());
        var dashboard = container.OpenDashboard();
        service.Register(Host.Other());

        dashboard.RefreshCommand.Execute(null);

        // The connector registered after opening appears only after the refresh, ahead of SecsGem
        // because A 设备 sorts first.
        Assert.Equal(["Other", "SecsGem"], dashboard.Connectors.Select(c => c.ConnectorId));
        Assert.Equal("SecsGem", dashboard.SelectedConnector.ConnectorId);
    }

    [Fact]
    public void Connect_and_disconnect_the_selected_connector()
    {
        var container = Host.Load();
        container.Register(new StandInConnector());
        var dashboard = container.OpenDashboard();
        // StandInConnector starts disconnected, so there is nothing to disconnect yet.
        Assert.False(dashboard.DisconnectCommand.CanExecute(null));

        dashboard.ConnectCommand.Execute(null);
        Assert.True(dashboard.SelectedConnector.IsConnected);
        Assert.Equal("SECS/GEM 设备 已连接", dashboard.StatusText);
        Assert.False(dashboard.ConnectCommand.CanExecute(null));

        dashboard.DisconnectCommand.Execute(null);
        Assert.False(dashboard.SelectedConnector.IsConnected);
        Assert.Equal("SECS/GEM 设备 已断开", dashboard.StatusText);
        Assert.True(dashboard.ConnectCommand.CanExecute(null));
    }

    [Fact]
    public void A_failing_connect_reports_the_error_ends_busy_and_rereads_the_state()
    {
        var container = Host.Load();
        var allowedWhileBusy = new List<bool>();
        var dashboard = container.OpenDashboard();
        // The callback reads the dashboard from inside ConnectAsync and records !IsBusy and the
        // three CanExecute results at that moment.
        container.Register(new FailingConnector(() => allowedWhileBusy.AddRange(
            [!dashboard.IsBusy, dashboard.RefreshCommand.CanExecute(null), dashboard.ConnectCommand.CanExecute(null), dashboard.DisconnectCommand.CanExecute(null)])));
        // The dashboard was opened before the connector existed, so only this refresh lists it and
        // selects it by the saved SecsGem id.
        dashboard.RefreshCommand.Execute(null);

        dashboard.ConnectCommand.Execute(null);

        // All four are false: the dashboard is busy and every command is disabled while the
        // connect runs.
        Assert.Equal([false, false, false, false], allowedWhileBusy);
        Assert.Equal("操作失败：设备无响应", dashboard.StatusText);
        Assert.False(dashboard.IsBusy);
        // True because FailingConnector set it before throwing; the next line shows the commands
        // follow that reread state.
        Assert.True(dashboard.SelectedConnector.IsConnected);
        Assert.True(dashboard.DisconnectCommand.CanExecute(null));
    }

    [Fact]
    public void Selecting_SecsGem_opens_its_sub_page_once_the_dispatcher_runs()
    {
        var container = Host.Load();
        var region = AddSecsGemRegion(container);
        container.Register(new StandInConnector());

        container.OpenDashboard();
        Assert.Null(region.ActivePage);
        // Runs the queued work at Background priority or higher, which is when the sub-page is
        // expected to be opened.
        Host.RunDispatcher();

        Assert.IsType<SecsGemPage>(region.ActivePage.View);
    }

    [Fact]
    public void No_sub_page_after_leaving_the_dashboard_or_for_another_connector()
    {
        var container = Host.Load();
        var region = AddSecsGemRegion(container);
        // Other is no SECS/GEM connector, so no sub-page should open for it.
        var service = container.Register(Host.Other());

        var dashboard = container.OpenDashboard();
        Host.RunDispatcher();
        Assert.Null(region.ActivePage);

        service.Register(new StandInConnector());
        dashboard.OnNavigatedTo(new NavigationContext());
        // The dashboard is left before the dispatcher runs, so the navigation queued for the
        // now-selected SecsGem connector must not take effect.
        dashboard.OnNavigatedFrom(new NavigationContext());
        Host.RunDispatcher();
        Assert.Null(region.ActivePage);
    }
}
