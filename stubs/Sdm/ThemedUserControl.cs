// Stand-in for the platform's themed base control (the host's SDK); only WPF reaches it.
namespace SDM.UI.Foundation;

public class ThemedUserControl : System.Windows.Controls.UserControl
{
}
