/*
 * Reads the Automation Provider configuration once, when the singleton is built, and keeps the
 * validated connector id for its lifetime.
 */
using Plugin.Platform.Automation.Cfg;
using SDM.Machine.Configuration;
using SDM.Plugin.SDK.Registration;

namespace Plugin.Platform.Automation.Services;

/// <summary>
/// 持有用于构造连接器的已保存自动化配置。
/// </summary>
[Singleton]
public sealed class AutomationProviderSettingsService
{
    private readonly string _selectedConnectorId;

    public AutomationProviderSettingsService(IActiveMachineDefinition active)
    {
        var options = active.Capture().ReadConfiguration<AutomationProviderOptions>(
            "Automation",
            "Provider");
        // An unsupported id throws here, so the service cannot be constructed with it.
        options.Validate();
        _selectedConnectorId = options.SelectedConnectorId;
    }

    public string SelectedConnectorId => _selectedConnectorId;
}
