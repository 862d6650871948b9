// Stand-in for Prism, which is not served here: the module, container and region-navigation members
// that the automation plug-in and its host call, built on Microsoft.Extensions.DependencyInjection.
using Microsoft.Extensions.DependencyInjection;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }
}

namespace Prism.Mvvm
{
    /// <summary>A page registered for navigation: its view and the view model paired with it.</summary>
    public sealed class ViewRegistration(Type view, Type viewModel)
    {
        public Type View { get; } = view;

        public Type ViewModel { get; } = viewModel;
    }
}

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        T Resolve<T>();
    }

    public interface IContainerRegistry
    {
        void RegisterForNavigation<TView, TViewModel>(string name);
    }

    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
        IServiceCollection Services { get; }
    }

    /// <summary>
    /// Registrations go into Services until the first Resolve builds the provider; an unregistered
    /// concrete type is built from the registered services.
    /// </summary>
    public sealed class Container : IContainerExtension
    {
        private ServiceProvider _provider;

        public IServiceCollection Services { get; } = new ServiceCollection();

        public Dictionary<string, ViewRegistration> Pages { get; } = [];

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type type) =>
            ActivatorUtilities.GetServiceOrCreateInstance(_provider ??= Services.BuildServiceProvider(), type);

        public void RegisterForNavigation<TView, TViewModel>(string name) =>
            Pages[name] = new ViewRegistration(typeof(TView), typeof(TViewModel));
    }
}

namespace Prism.Navigation.Regions
{
    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);

        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IRegionAware : INavigationAware
    {
    }

    public interface IRegionMemberLifetime
    {
        bool KeepAlive { get; }
    }

    public sealed class NavigationContext
    {
    }

    public sealed class RegionPage(string name, object view, object viewModel)
    {
        public string Name { get; } = name;

        public object View { get; } = view;

        public object ViewModel { get; } = viewModel;
    }

    /// <summary>A named place that shows one page at a time; pages kept alive stay in Views.</summary>
    public sealed class Region(string name)
    {
        public string Name { get; } = name;

        public List<RegionPage> Views { get; } = [];

        public RegionPage ActivePage { get; private set; }

        public event Action ActivePageChanged;

        internal void Activate(RegionPage page)
        {
            ActivePage = page;
            ActivePageChanged?.Invoke();
        }
    }

    public interface IRegionManager
    {
        ICollection<Region> Regions { get; }

        void RequestNavigate(string regionName, string target);
    }

    public sealed class RegionManager : IRegionManager
    {
        private readonly Container _container;

        public RegionManager(Container container)
        {
            _container = container;
            Current = this;
        }

        /// <summary>The application's region manager, where XAML regions add themselves.</summary>
        public static RegionManager Current { get; private set; }

        public ICollection<Region> Regions { get; } = new List<Region>();

        /// <summary>
        /// Reuses a kept page of that name whose view model agrees to be the target, else builds the
        /// registered one; a missing region or an unregistered target does nothing.
        /// </summary>
        public void RequestNavigate(string regionName, string target)
        {
            var region = Regions.FirstOrDefault(r => r.Name == regionName);
            if (region is null)
            {
                return;
            }

            var context = new NavigationContext();
            var page = region.Views.FirstOrDefault(p => p.Name == target &&
                (p.ViewModel as INavigationAware)?.IsNavigationTarget(context) != false);
            if (page is null)
            {
                if (!_container.Pages.TryGetValue(target, out var registration))
                {
                    return;
                }

                page = new RegionPage(target, _container.Resolve(registration.View), _container.Resolve(registration.ViewModel));
                region.Views.Add(page);
            }

            var previous = region.ActivePage;
            if (previous is not null && previous != page)
            {
                (previous.ViewModel as INavigationAware)?.OnNavigatedFrom(context);
                if ((previous.ViewModel as IRegionMemberLifetime)?.KeepAlive != true)
                {
                    region.Views.Remove(previous);
                }
            }

            region.Activate(page);
            (page.ViewModel as INavigationAware)?.OnNavigatedTo(context);
        }
    }
}
