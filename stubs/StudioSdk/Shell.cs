// Stand-in for the Visual Studio shell's managed package framework (Microsoft.VisualStudio.Shell):
// packages sited by the host, tool window panes, menu commands and the registration attributes.
namespace Microsoft.VisualStudio.Shell
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Windows.Forms;

    public enum VsDockStyle { Tabbed }

    // Stands in for IVsUIShell.CreateToolWindow: the host gives a tool window pane its frame.
    public interface IToolWindowFrameProvider
    {
        object CreateToolWindowFrame(ToolWindowPane pane);
    }

    public abstract class Package : IServiceProvider
    {
        private IServiceProvider site;
        private OleMenuCommandService menuCommandService;
        private readonly Dictionary<Type, ToolWindowPane> toolWindows = new Dictionary<Type, ToolWindowPane>();

        public void SetSite(IServiceProvider serviceProvider)
        {
            site = serviceProvider;
            Initialize();
        }

        protected virtual void Initialize()
        {
        }

        protected virtual object GetService(Type serviceType)
        {
            if (serviceType == typeof(IMenuCommandService))
            {
                if (menuCommandService == null)
                    menuCommandService = new OleMenuCommandService(this);
                return menuCommandService;
            }
            return site == null ? null : site.GetService(serviceType);
        }

        object IServiceProvider.GetService(Type serviceType)
        {
            return GetService(serviceType);
        }

        public ToolWindowPane FindToolWindow(Type toolWindowType, int id, bool create)
        {
            ToolWindowPane pane;
            // The id is ignored: each pane type gets a single pane whatever the id, unlike the
            // shell, which keeps a separate instance for each type and id.
            if (!toolWindows.TryGetValue(toolWindowType, out pane) && create)
            {
                pane = (ToolWindowPane)Activator.CreateInstance(toolWindowType);
                pane.Frame = ((IToolWindowFrameProvider)GetService(typeof(IToolWindowFrameProvider))).CreateToolWindowFrame(pane);
                toolWindows[toolWindowType] = pane;
            }
            return pane;
        }
    }

    public class ToolWindowPane
    {
        public ToolWindowPane(IServiceProvider provider)
        {
        }

        public string Caption { get; set; }
        public int BitmapResourceID { get; set; }
        public int BitmapIndex { get; set; }
        public object Frame { get; set; }

        public virtual IWin32Window Window
        {
            get { return null; }
        }
    }

    public class OleMenuCommand : MenuCommand
    {
        public OleMenuCommand(EventHandler invokeHandler, CommandID id) : base(invokeHandler, id)
        {
        }

        public event EventHandler BeforeQueryStatus;

        public string Text { get; set; }

        public override int OleStatus
        {
            get
            {
                if (BeforeQueryStatus != null)
                    BeforeQueryStatus(this, EventArgs.Empty);
                return base.OleStatus;
            }
        }
    }

    public class OleMenuCommandService : MenuCommandService
    {
        public OleMenuCommandService(IServiceProvider serviceProvider) : base(serviceProvider)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PackageRegistrationAttribute : Attribute
    {
        public bool UseManagedResourcesOnly { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class InstalledProductRegistrationAttribute : Attribute
    {
        /// <summary>
        /// The arguments are dropped, and this attribute and the other registration attributes here
        /// store nothing but their settable properties.
        /// </summary>
        public InstalledProductRegistrationAttribute(string productName, string productDetails, string productId)
        {
        }

        public int IconResourceID { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideAutoLoadAttribute : Attribute
    {
        public ProvideAutoLoadAttribute(string cmdUiContextGuid)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ProvideMenuResourceAttribute : Attribute
    {
        public ProvideMenuResourceAttribute(string resourceId, int version)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideToolWindowAttribute : Attribute
    {
        public ProvideToolWindowAttribute(Type toolType)
        {
        }

        public VsDockStyle Style { get; set; }
        public string Window { get; set; }
    }
}

namespace Microsoft.VisualStudio
{
    using System.Runtime.InteropServices;

    public static class ErrorHandler
    {
        public static int ThrowOnFailure(int hr)
        {
            if (hr < 0)
                Marshal.ThrowExceptionForHR(hr);
            return hr;
        }
    }
}
