// The host's part, played by a console program: it loads the automation plug-in into the Prism
// stand-in container, runs the start-up participants, hands in a connector and opens the dashboard as
// navigation would (WPF views cannot be shown here).
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Plugin.Platform.Automation;
using Plugin.Platform.Automation.ViewModels;
using Prism.Ioc;
using Prism.Navigation.Regions;
using SDM.Core.Abstractions;
using SDM.Machine.Configuration;
using SDM.UI.Foundation.Localization;
using Stubs.Devices;

namespace AutomationHost;

public static class Program
{
    /// <summary>Usage: AutomationHost.exe [machine definition JSON file, else machine.json beside it]</summary>
    public static async Task<int> Main(string[] args)
    {
        var path = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "machine.json");
        var container = Load(new ConfigurationBuilder().AddJsonFile(path).Build());
        var participants = container.Resolve<IEnumerable<ISdmRuntimeParticipant>>().ToList();
        foreach (var participant in participants)
        {
            await participant.InitializeAsync(CancellationToken.None);
            await participant.StartAsync(CancellationToken.None);
        }

        container.Resolve<IAutomationService>().Register(new StandInConnector());
        foreach (var participant in participants)
        {
            await participant.OnApplicationReadyAsync(CancellationToken.None);
        }

        try
        {
            var dashboard = container.Resolve<AutomationDashboardViewModel>();
            dashboard.OnNavigatedTo(new NavigationContext());
            foreach (var item in dashboard.Connectors)
            {
                Console.WriteLine($"{item.DisplayName} [{item.ConnectorTypeLabel}] {item.Description} - {item.StatusText}");
            }

            if (!dashboard.HasConnectors)
            {
                Console.WriteLine(dashboard.EmptyHintText);
            }

            Console.WriteLine(dashboard.StatusText);
            return 0;
        }
        catch (InvalidDataException ex)
        {
            Console.Error.WriteLine(ex.Message);
            return 1;
        }
        finally
        {
            foreach (var participant in participants)
            {
                await participant.StopAsync(CancellationToken.None);
            }
        }
    }

    /// <summary>Creates the container with the host services and loads the plug-in into it.</summary>
    public static Container Load(IConfiguration machineDefinition, ILogService log = null)
    {
        var container = new Container();
        container.Services
            .AddSingleton(log ?? new ConsoleLogService())
            .AddSingleton<ILocalizationService, LocalizationService>()
            .AddSingleton<IActiveMachineDefinition>(new ActiveMachineDefinition(machineDefinition))
            .AddSingleton<IRegionManager>(new RegionManager(container));
        var module = new AutomationModule();
        try
        {
            module.RegisterTypes(container);
        }
        catch (FileNotFoundException ex) when (ex.FileName.StartsWith("PresentationFramework"))
        {
            // Mono has no WPF, so its last step, the dashboard view's registration, may fail to load;
            // everything else is in the container by then.
            Console.WriteLine("WPF is missing here: the dashboard view is not registered, its view model is.");
        }
        module.OnInitialized(container);
        return container;
    }
}
