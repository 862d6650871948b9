// Stand-in for Prism's XAML part: RegionManager.RegionName under http://prismlibrary.com/. It makes a
// ContentControl a region of the application's region manager and shows the region's active page in it.
// The only stand-in code that names WPF types, so only WPF reaches it.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Prism.Navigation.Regions;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Xaml")]

namespace Prism.Xaml;

public static class RegionManager
{
    public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
        "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

    public static string GetRegionName(DependencyObject target) => (string)target.GetValue(RegionNameProperty);

    public static void SetRegionName(DependencyObject target, string value) => target.SetValue(RegionNameProperty, value);

    private static void OnRegionNameChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
    {
        var control = (ContentControl)target;
        var region = new Region((string)e.NewValue);
        region.ActivePageChanged += () =>
        {
            control.Content = region.ActivePage.View;
            if (region.ActivePage.View is FrameworkElement view)
            {
                view.DataContext = region.ActivePage.ViewModel;
            }
        };
        Navigation.Regions.RegionManager.Current.Regions.Add(region);
    }
}
