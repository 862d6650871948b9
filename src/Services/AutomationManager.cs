/*
 * Keeps an in-memory list of automation connectors, unique by ConnectorId; lookups by an unknown
 * id return null.
 */
using SDM.Core.Abstractions;
using SDM.Plugin.SDK.Registration;

namespace Plugin.Platform.Automation.Services;

/// <summary>
/// 自动化服务实现：集中管理本平台注册的所有 <see cref="IAutomationConnector"/>。
/// </summary>
[Singleton<IAutomationService>]
public sealed class AutomationManager : IAutomationService
{
    private readonly List<IAutomationConnector> _connectors = [];

    public IReadOnlyList<IAutomationConnector> Connectors => _connectors;

    public void Register(IAutomationConnector connector)
    {
        // A second connector with an existing id is ignored, so the first registration wins.
        if (_connectors.Any(c => c.ConnectorId == connector.ConnectorId)) return;
        _connectors.Add(connector);
    }

    public IAutomationConnector? GetConnector(string connectorId) =>
        _connectors.FirstOrDefault(c => c.ConnectorId == connectorId);
}
