/*
 * Wires the automation plugin into the host. RegisterTypes fills a fresh ServiceCollection with
 * the automation manager, the provider settings service, a runtime participant and a settings
 * entry for AutomationProviderOptions, copies it into the Prism container, and then adds the
 * dashboard navigation route. OnInitialized runs afterwards, once services can be resolved, and
 * registers this assembly's localization resources under the "Automation" key. The runtime
 * participant only logs during initialization.
 */
using Microsoft.Extensions.DependencyInjection;
using Plugin.Platform.Automation.ViewModels;
using Plugin.Platform.Automation.Views;
using Plugin.Platform.Automation.Cfg;
using Plugin.Platform.Automation.Services;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Navigation.Regions;
using SDM.Plugin.SDK;
using SDM.Plugin.SDK.Registration;
using SDM.UI.Foundation;
using SDM.UI.Foundation.Settings;
using SDM.Core.Abstractions;
using SDM.Core.Cfg;
using SDM.Equipment.Operation;
using SDM.Machine.Configuration;
using SDM.Plugin.SDK.Settings;
using SDM.UI.Foundation.Localization;

namespace Plugin.Platform.Automation;

/// <summary>
/// 自动化插件模块：注册自动化服务聚合层、连接器设置项与 Dashboard 页面。
/// </summary>

[AutoRegister]
public class AutomationModule : IModule
{
    static readonly Type[] __SdmRequiredServiceTypes = Array.Empty<Type>();

    public void OnInitialized(IContainerProvider containerProvider)
    {
        containerProvider.Resolve<ILocalizationService>()
            .RegisterResourceProviders("Automation", typeof(AutomationModule).Assembly);
    }

    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        var services = new ServiceCollection();

        services.AddSingleton<AutomationManager>();
        services.AddSingletonAlias<IAutomationService, AutomationManager>();
        services.AddSingleton<AutomationProviderSettingsService>();

        // Manual registrations must be added before Populate, because only what the collection
        // holds at that point reaches the container.
        ConfigureManual(services);
        ((IContainerExtension)containerRegistry).Populate(services);
        // The navigation route goes straight to the Prism registry, so it does not depend on the
        // collection.
        ConfigurePrism(containerRegistry);
    }

    private void ConfigureManual(IServiceCollection services)
    {
        services.AddSingleton<AutomationRuntimeParticipant>();
        services.AddSingletonAlias<ISdmRuntimeParticipant, AutomationRuntimeParticipant>();
        // The validation hook calls AutomationProviderOptions.Validate, so a settings value whose
        // connector id is not exactly "SecsGem" is rejected.
        services.RegisterCompositeMachineMember<AutomationProviderOptions>(
            "Composite.System.General",
            "Automation.SettingsTitle",
            90,
            true,
            OperationMode.Offline,
            null,
            validateSettingsValue: options => options.Validate());
    }

    private void ConfigurePrism(IContainerRegistry containerRegistry)
    {
        containerRegistry.RegisterForNavigation<AutomationDashboardView, AutomationDashboardViewModel>("Automation.Dashboard");
    }

}
/// <summary>
/// Holds no state beyond its fixed descriptor; start, ready and stop do no work and return an
/// already completed task.
/// </summary>
internal sealed class AutomationRuntimeParticipant : ISdmRuntimeParticipant
{
    private readonly IAutomationService automationService;
    private readonly ILogService logger;

    public AutomationRuntimeParticipant(IAutomationService automationService, ILogService logger)
    {
        this.automationService = automationService;
        this.logger = logger;
        Descriptor = new RuntimeParticipantDescriptor("Plugin.Platform.Automation", "自动化服务");
    }

    /// <inheritdoc />
    public RuntimeParticipantDescriptor Descriptor { get; }

    /// <inheritdoc />
    public Task InitializeAsync(CancellationToken ct)
    {
        // A canceled token throws here, before anything is logged.
        ct.ThrowIfCancellationRequested();
        _ = automationService;
        logger.Info("自动化服务初始化完成");
        return Task.CompletedTask;
    }

    /// <inheritdoc />
    public Task StartAsync(CancellationToken ct) => Task.CompletedTask;

    /// <inheritdoc />
    public Task OnApplicationReadyAsync(CancellationToken ct) => Task.CompletedTask;

    /// <inheritdoc />
    public Task StopAsync(CancellationToken ct) => Task.CompletedTask;
}
