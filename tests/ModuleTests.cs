/*
 * Checks what loading the plug-in puts in the container and how its parts behave on their own. It
 * covers the shared AutomationManager registration, the runtime participant's start-up logging and
 * cancellation, and the connector registry's duplicate and case rules. It also covers the
 * connector setting's page placement, validation and default.
 */
using Plugin.Platform.Automation.Cfg;
using Plugin.Platform.Automation.Services;
using SDM.Core.Abstractions;
using SDM.Equipment.Operation;
using SDM.UI.Foundation.Localization;
using SDM.UI.Foundation.Settings;
using Stubs.Devices;
using Xunit;

namespace Plugin.Platform.Automation.Tests;

public class ModuleTests
{
    /// <summary>
    /// Passed in through Host.Load(log:), so the test sees exactly what start-up logs.
    /// </summary>
    private sealed class LogRecorder : ILogService
    {
        public List<string> Lines { get; } = [];

        public void Info(string message) => Lines.Add(message);
    }

    [Fact]
    public void Loading_registers_the_shared_service_participant_setting_and_strings()
    {
        var container = Host.Load();

        // Both service types resolve to one instance, so connectors registered through either are
        // shared.
        Assert.Same(container.Resolve<AutomationManager>(), container.Resolve<IAutomationService>());
        Assert.Equal("Plugin.Platform.Automation", container.Resolve<ISdmRuntimeParticipant>().Descriptor.Id);
        Assert.Equal(typeof(AutomationProviderOptions), container.Resolve<CompositeMachineMember>().OptionsType);
        Assert.Same(typeof(AutomationModule).Assembly, ((LocalizationService)container.Resolve<ILocalizationService>()).Providers["Automation"]);
    }

    [Fact]
    public async Task Start_up_builds_the_service_and_logs_and_a_cancelled_token_throws()
    {
        var log = new LogRecorder();
        var participant = Host.Load(log: log).Resolve<ISdmRuntimeParticipant>();

        await participant.InitializeAsync(CancellationToken.None);
        await participant.StartAsync(CancellationToken.None);
        await participant.OnApplicationReadyAsync(CancellationToken.None);
        await participant.StopAsync(CancellationToken.None);

        // Of the four start-up steps, exactly one message is expected.
        Assert.Equal(["自动化服务初始化完成"], log.Lines);
        // ThrowsAnyAsync also accepts derived types such as TaskCanceledException.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => participant.InitializeAsync(new CancellationToken(true)));
    }

    [Fact]
    public void Registry_ignores_a_duplicate_id_matches_exactly_and_shows_later_registrations()
    {
        var first = new StandInConnector();
        var service = new AutomationManager();
        // Taken before any registration; the count of 2 later shows the list reflects later
        // registrations.
        var connectors = service.Connectors;

        service.Register(first);
        // Same id SecsGem as the first, so it is ignored; the next id differs only in case and is
        // added.
        service.Register(new StandInConnector(displayName: "重复"));
        service.Register(Host.Other("secsgem"));

        Assert.Equal(2, connectors.Count);
        Assert.Same(first, service.GetConnector("SecsGem"));
        Assert.Equal("secsgem", service.GetConnector("secsgem").ConnectorId);
        // Lookup is case-sensitive, so SECSGEM finds nothing.
        Assert.Null(service.GetConnector("SECSGEM"));
    }

    [Fact]
    public void Connector_setting_sits_on_the_general_page_offline_and_accepts_only_SecsGem()
    {
        var container = Host.Load();
        var member = container.Resolve<CompositeMachineMember>();

        Assert.Equal(("Composite.System.General", 90, OperationMode.Offline), (member.CompositeId, member.Order, member.EditableMode));
        member.ValidateSettingsValue(new AutomationProviderOptions());
        // Null, empty, wrong case and unknown ids are all refused, while the default options pass.
        foreach (var refused in new[] { null, "", "secsgem", "Foo" })
        {
            Assert.Throws<InvalidDataException>(() => member.ValidateSettingsValue(new AutomationProviderOptions { SelectedConnectorId = refused }));
        }

        Assert.Equal("SecsGem", container.Resolve<AutomationProviderSettingsService>().SelectedConnectorId);
    }

    [Fact]
    public void Settings_service_refuses_an_unsupported_saved_id_and_defaults_to_SecsGem()
    {
        // An unsupported saved id fails when the settings service is built, that is, on Resolve.
        var error = Assert.Throws<InvalidDataException>(() => Host.Load("Foo").Resolve<AutomationProviderSettingsService>());
        Assert.Equal("不支持的自动化连接器：Foo", error.Message);

        Assert.Equal("SecsGem", Host.Load(null).Resolve<AutomationProviderSettingsService>().SelectedConnectorId);
    }
}
