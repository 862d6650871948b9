// Stand-in for the equipment-control platform's SDK, which is the host's and not to be had here: the
// members that the automation plug-in uses, and plain working host services (console log, localization,
// the active machine definition over Microsoft.Extensions.Configuration).
using System.Reflection;
using System.Windows.Input;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Prism.Ioc;
using SDM.Equipment.Operation;

namespace SDM.Plugin.SDK
{
    /// <summary>Marks a module that the host loads by itself.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AutoRegisterAttribute : Attribute
    {
    }
}

namespace SDM.Plugin.SDK.Registration
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SingletonAttribute : Attribute
    {
    }

    public sealed class SingletonAttribute<TService> : SingletonAttribute
    {
    }

    public static class RegistrationExtensions
    {
        /// <summary>Serves TService as the one TImplementation singleton.</summary>
        public static IServiceCollection AddSingletonAlias<TService, TImplementation>(this IServiceCollection services)
            where TService : class
            where TImplementation : class, TService =>
            services.AddSingleton<TService>(provider => provider.GetRequiredService<TImplementation>());

        public static void Populate(this IContainerExtension container, IServiceCollection services)
        {
            foreach (var descriptor in services)
            {
                container.Services.Add(descriptor);
            }
        }
    }
}

namespace SDM.Plugin.SDK.Settings
{
    /// <summary>The values that the settings page offers for a property.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SettingsOptionsAttribute(params string[] options) : Attribute
    {
        public string[] Options { get; } = options;
    }
}

namespace SDM.Core.Cfg
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CfgPathAttribute(string path) : Attribute
    {
        public string Path { get; } = path;
    }
}

namespace SDM.Equipment.Operation
{
    public enum OperationMode
    {
        Offline,
    }
}

namespace SDM.Core.Abstractions
{
    public interface IAutomationConnector
    {
        string ConnectorId { get; }

        string DisplayName { get; }

        bool IsConnected { get; }

        Task ConnectAsync();

        Task DisconnectAsync();
    }

    public interface IAutomationService
    {
        IReadOnlyList<IAutomationConnector> Connectors { get; }

        void Register(IAutomationConnector connector);

        IAutomationConnector GetConnector(string connectorId);
    }

    public interface ILogService
    {
        void Info(string message);
    }

    public sealed class ConsoleLogService : ILogService
    {
        public void Info(string message) => Console.WriteLine($"[INFO] {message}");
    }

    /// <summary>A part that the host runs through start-up, readiness and shut-down.</summary>
    public interface ISdmRuntimeParticipant
    {
        RuntimeParticipantDescriptor Descriptor { get; }

        Task InitializeAsync(CancellationToken ct);

        Task StartAsync(CancellationToken ct);

        Task OnApplicationReadyAsync(CancellationToken ct);

        Task StopAsync(CancellationToken ct);
    }

    public sealed class RuntimeParticipantDescriptor(string id, string displayName)
    {
        public string Id { get; } = id;

        public string DisplayName { get; } = displayName;
    }
}

namespace SDM.Machine.Configuration
{
    public interface IActiveMachineDefinition
    {
        MachineDefinitionSnapshot Capture();
    }

    public sealed class ActiveMachineDefinition(IConfiguration configuration) : IActiveMachineDefinition
    {
        public MachineDefinitionSnapshot Capture() => new(configuration);
    }

    public sealed class MachineDefinitionSnapshot(IConfiguration configuration)
    {
        /// <summary>Binds the saved "section:name" values to a T; a new T where nothing is saved.</summary>
        public T ReadConfiguration<T>(string section, string name) where T : new() =>
            configuration.GetSection($"{section}:{name}").Get<T>() ?? new T();
    }
}

namespace SDM.UI.Foundation.Settings
{
    /// <summary>A member that a plug-in adds to one of the host's composite settings pages.</summary>
    public sealed class CompositeMachineMember
    {
        public string CompositeId { get; set; }

        public string TitleKey { get; set; }

        public int Order { get; set; }

        public bool IsVisible { get; set; }

        public OperationMode EditableMode { get; set; }

        public string DescriptionKey { get; set; }

        public Type OptionsType { get; set; }

        /// <summary>Runs before a value is saved; throws to refuse it.</summary>
        public Action<object> ValidateSettingsValue { get; set; }
    }

    public static class CompositeSettingsExtensions
    {
        public static IServiceCollection RegisterCompositeMachineMember<T>(
            this IServiceCollection services,
            string compositeId,
            string titleKey,
            int order,
            bool isVisible,
            OperationMode editableMode,
            string descriptionKey,
            Action<T> validateSettingsValue = null) =>
            services.AddSingleton(new CompositeMachineMember
            {
                CompositeId = compositeId,
                TitleKey = titleKey,
                Order = order,
                IsVisible = isVisible,
                EditableMode = editableMode,
                DescriptionKey = descriptionKey,
                OptionsType = typeof(T),
                ValidateSettingsValue = value => validateSettingsValue?.Invoke((T)value),
            });
    }
}

namespace SDM.UI.Foundation.Localization
{
    public interface ILocalizationService
    {
        void RegisterResourceProviders(string name, Assembly assembly);
    }

    public sealed class LocalizationService : ILocalizationService
    {
        public Dictionary<string, Assembly> Providers { get; } = [];

        public void RegisterResourceProviders(string name, Assembly assembly) => Providers[name] = assembly;
    }

    public static class Loc
    {
        /// <summary>The stand-in ships no translations, so every key reads as its fallback text.</summary>
        public static string T(string key, string fallback) => fallback;
    }
}

namespace SDM.UI.Foundation.Mvvm
{
    public abstract class ObservableObject : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
    }

    public sealed class RelayCommand(Action<object> execute, Func<object, bool> canExecute) : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => canExecute(parameter);

        public void Execute(object parameter) => execute(parameter);

        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
