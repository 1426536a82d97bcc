// Stand-in for Atmel Studio's services (Atmel.Studio.Services): the service provider that the studio
// registers, its toolchain service, and the project listener with its events and project handle.
namespace Atmel.Studio.Services
{
    using System;
    using System.Collections.Generic;
    using Atmel.Studio.Extensibility.Toolchain;

    public interface IToolchainService
    {
        ICCompilerToolchain GetCCompilerToolchain(string name, string flavour);
    }

    public static class ATServiceProvider
    {
        private static IServiceProvider serviceProvider;

        // Atmel Studio registers its services here when it starts.
        public static void SetServiceProvider(IServiceProvider provider)
        {
            serviceProvider = provider;
        }

        public static IServiceProvider GetServiceProvider()
        {
            return serviceProvider;
        }

        public static IToolchainService ToolchainService
        {
            get { return (IToolchainService)serviceProvider.GetService(typeof(IToolchainService)); }
        }
    }

    // An Atmel Studio project as the project listeners see it.
    public interface IProjectHandle
    {
        string Name { get; }
        string ProjectFolder { get; }
        string DeviceName { get; }
        string ToolchainName { get; }
        IEnumerable<string> GetFiles();
        string GetProperty(string name);
        string GetProperty(string name, string configuration);
        void SetProperty(string name, string value);
        void SetProperty(string name, string value, string configuration);
    }

    public class ProjectCreatedEventArgs : EventArgs
    {
        public ProjectCreatedEventArgs(IProjectHandle project)
        {
            ProjectHandle = project;
        }

        public IProjectHandle ProjectHandle { get; private set; }
    }

    public class DeviceChangedEventArgs : EventArgs
    {
        public DeviceChangedEventArgs(IProjectHandle project)
        {
            ProjectHandle = project;
        }

        public IProjectHandle ProjectHandle { get; private set; }
    }

    public class ProjectUpgradeEventArgs : EventArgs
    {
        public ProjectUpgradeEventArgs(IProjectHandle project)
        {
            Project = project;
        }

        public IProjectHandle Project { get; private set; }
    }

    public class ATProjectListener
    {
        public virtual void OnProjectCreated(ProjectCreatedEventArgs args) { }

        public virtual void OnDeviceChanged(DeviceChangedEventArgs args) { }

        public virtual void OnBeforeProjectUpgrade(ProjectUpgradeEventArgs args) { }
    }
}
