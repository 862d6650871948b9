/*
 * Holds the saved connector choice from the Automation:Provider section, which defaults to
 * "SecsGem" and offers only that value. Validate is the check that the module and the settings
 * service call before using the value.
 */
using SDM.Core.Cfg;
using SDM.Plugin.SDK.Settings;
using System.ComponentModel.DataAnnotations;

namespace Plugin.Platform.Automation.Cfg;

/// <summary>
/// 自动化平台固定段 Automation.Provider.SelectedConnectorId，供设置页选择连接器实现。
/// </summary>
[CfgPath("Automation:Provider")]
public sealed class AutomationProviderOptions
{
    /// <summary>
    /// 所有受支持的自动化连接器 Id。平台持有白名单；未知配置必须使该模块拒绝启用。
    /// </summary>
    [Display(
        Name = "Automation.Settings.ConnectorId",
        GroupName = "Automation.Group.Basic",
        Order = 10)]
    [SettingsOptions(AutomationConnectorIds.SecsGem)]
    public string SelectedConnectorId { get; set; } = AutomationConnectorIds.SecsGem;

    public void Validate()
    {
        // The comparison is ordinal and case-sensitive, so "secsgem" or null throws
        // InvalidDataException.
        if (SelectedConnectorId != AutomationConnectorIds.SecsGem)
        {
            throw new InvalidDataException($"不支持的自动化连接器：{SelectedConnectorId}");
        }
    }
}

public static class AutomationConnectorIds
{
    public const string SecsGem = "SecsGem";
}
