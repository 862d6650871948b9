/*
 * Wraps one connector for display. The id and name are copied once, a type label and a description
 * are derived from the id, and the connection flag is a cached copy of the connector's own state.
 * That cache changes only when RefreshState runs, which the constructor and the dashboard call.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Plugin.Platform.Automation.Cfg;
using SDM.UI.Foundation.Mvvm;
using SDM.Core.Abstractions;
using SDM.UI.Foundation.Localization;

namespace Plugin.Platform.Automation.ViewModels;

/// <summary>
/// 自动化连接器列表项 ViewModel。增加连接器类型与描述用于 UI 展示。
/// </summary>
public sealed class AutomationConnectorItemViewModel : ObservableObject
{
    private readonly IAutomationConnector _connector;
    private bool _isConnected;

    public AutomationConnectorItemViewModel(IAutomationConnector connector)
    {
        _connector = connector;
        ConnectorId = connector.ConnectorId;
        DisplayName = connector.DisplayName;
        // 按 ConnectorId 推断类型与描述
        ConnectorTypeLabel = ResolveConnectorTypeLabel(connector.ConnectorId);
        Description        = ResolveDescription(connector.ConnectorId);
        // Seeds the cached flag so a new item shows the current state without a separate refresh.
        RefreshState();
    }

    public string ConnectorId { get; }

    public string DisplayName { get; }

    /// <summary>连接器类型标签（SECS/GEM 或 Automation）</summary>
    public string ConnectorTypeLabel { get; }

    /// <summary>连接器描述（用于卡片副标题）</summary>
    public string Description { get; }

    public bool IsConnected
    {
        get => _isConnected;
        private set => SetProperty(ref _isConnected, value);
    }

    /// <summary>
    /// The text is computed on each read and never stored, so raising its change re-reads the
    /// localized text.
    /// </summary>
    public string StatusText => IsConnected
        ? Loc.T("Automation.StatusConnected", "已连接")
        : Loc.T("Automation.StatusDisconnected", "未连接");

    public IAutomationConnector Connector => _connector;

    /// <summary>
    /// Copies the connector's current state. StatusText is always raised, so the text also
    /// refreshes when the state stays the same, for example after a language change.
    /// </summary>
    public void RefreshState()
    {
        // The property name is passed explicitly because this call is made from RefreshState
        // rather than from the IsConnected setter, so the caller name would otherwise be wrong.
        SetProperty(ref _isConnected, _connector.IsConnected, nameof(IsConnected));
        OnPropertyChanged(nameof(StatusText));
    }

    /// <summary>
    /// The comparison ignores case, so "secsgem" still gets the "SECS/GEM" label; any other id gets
    /// "Automation".
    /// </summary>
    private static string ResolveConnectorTypeLabel(string connectorId) =>
        string.Equals(connectorId, AutomationConnectorIds.SecsGem, StringComparison.OrdinalIgnoreCase)
            ? "SECS/GEM" // SECS/GEM 协议缩写，保持原文不翻译
            : "Automation";

    private static string ResolveDescription(string connectorId) =>
        string.Equals(connectorId, AutomationConnectorIds.SecsGem, StringComparison.OrdinalIgnoreCase)
            ? Loc.T("Automation.SecsGemConnectorDescription", "内置 SECS/GEM 设备自动化连接器。")
            : Loc.T("Automation.GenericConnectorDescription", "自动化连接器");
}
