/*
 * Code-behind for the dashboard view; its constructor only loads the XAML-defined content.
 */
using SDM.UI.Foundation;
using Prism.Mvvm;

namespace Plugin.Platform.Automation.Views;

/// <summary>
/// 自动化 Dashboard 页面：展示连接器列表与连接状态。
/// </summary>
public partial class AutomationDashboardView : ThemedUserControl
{
    public AutomationDashboardView()
    {
        InitializeComponent();
    }
}
