/*
 * Test helpers that play the host's part. Load builds the container through
 * AutomationHost.Program.Load from an in-memory machine definition that holds the saved connector
 * id. Register hands connectors to the resolved automation service, OpenDashboard resolves the
 * dashboard and calls OnNavigatedTo, and RunDispatcher runs the work already queued on this
 * thread's WPF dispatcher.
 */
using System.Windows.Threading;
using Microsoft.Extensions.Configuration;
using Plugin.Platform.Automation.ViewModels;
using Prism.Ioc;
using Prism.Navigation.Regions;
using SDM.Core.Abstractions;
using Stubs.Devices;

namespace Plugin.Platform.Automation.Tests;

/// <summary>Plays the host's part through the example host: the plug-in loaded with a saved connector id.</summary>
internal static class Host
{
    /// <summary>
    /// The key follows the section:name form that MachineDefinitionSnapshot.ReadConfiguration
    /// binds. Passing null saves no usable id, the case ModuleTests uses to get the default.
    /// </summary>
    public static Container Load(string savedConnectorId = "SecsGem", ILogService log = null) =>
        AutomationHost.Program.Load(
            new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string> { ["Automation:Provider:SelectedConnectorId"] = savedConnectorId })
                .Build(),
            log);

    /// <summary>
    /// Resolving builds the container's provider on first use, and registrations added to Services
    /// after that are not seen.
    /// </summary>
    public static IAutomationService Register(this Container container, params IAutomationConnector[] connectors)
    {
        var service = container.Resolve<IAutomationService>();
        foreach (var connector in connectors)
        {
            service.Register(connector);
        }

        return service;
    }

    public static AutomationDashboardViewModel OpenDashboard(this Container container)
    {
        var dashboard = container.Resolve<AutomationDashboardViewModel>();
        dashboard.OnNavigatedTo(new NavigationContext());
        return dashboard;
    }

    /// <summary>
    /// The defaults give id Other and name A 设备, which comes before SECS/GEM 设备 by name.
    /// </summary>
    public static StandInConnector Other(string id = "Other", string name = "A 设备") => new(id, name);

    public static void RunDispatcher()
    {
        var frame = new DispatcherFrame();
        // Queues an exit item at Background priority. PushFrame then runs the dispatcher loop
        // until that item ends it, after any items already queued at the same or higher priority.
        Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
        Dispatcher.PushFrame(frame);
    }
}
