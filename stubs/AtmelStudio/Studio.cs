// The stand-in Atmel Studio (Atmel Studio, and the Visual Studio shell it is built on, cannot be had
// here): it loads the extension's assemblies, composes their MEF exports, creates and sites their
// packages, keeps the solution and its projects over the files on disk and serves them as DTE, shows
// tool windows as forms, and runs the user's actions.
namespace AtmelStudio
{
    using Atmel.Studio.Extensibility.Toolchain;
    using Atmel.Studio.Services;
    using CVBuildTargets;
    using EnvDTE;
    using Microsoft.Build.Framework;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.ComponentModel.Composition.Hosting;
    using System.ComponentModel.Design;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;

    public class Studio : IServiceProvider, IToolchainService, IToolWindowFrameProvider, IBuildEngine
    {
        public const string Flavour = "Native";

        public readonly List<IToolchainFactory> Toolchains;
        public readonly List<ATProjectListener> Listeners;
        public readonly List<Package> Packages = new List<Package>();
        public readonly List<StudioProject> Projects = new List<StudioProject>();
        public readonly Dictionary<string, Form> ToolWindows = new Dictionary<string, Form>(StringComparer.OrdinalIgnoreCase);

        // What the build logged, as it was printed
        public readonly List<string> BuildLog = new List<string>();

        public StudioProject ActiveProject;

        // The open solution's file; null when no solution is open
        public string SolutionFile;

        private readonly object dte;
        private Delegate opened;
        private Delegate beforeClosing;

        public Studio()
        {
            var types = new List<Type>();
            foreach (var assembly in new[] { typeof(CVMenus.CVMenusPackage).Assembly, typeof(ToolchainProvider.ToolchainProvider).Assembly, typeof(CVToolTask).Assembly })
            {
                try
                {
                    types.AddRange(assembly.GetTypes());
                }
                catch (ReflectionTypeLoadException e)
                {
                    // The WPF options page cannot be loaded here
                    types.AddRange(e.Types.Where(t => t != null));
                }
            }

            // The parts are the exported types: the others' members need WPF, which Mono lacks
            var container = new CompositionContainer(new TypeCatalog(types.Where(t => t.IsDefined(typeof(ExportAttribute), false))));
            Toolchains = container.GetExportedValues<IToolchainFactory>().ToList();
            Listeners = container.GetExportedValues<ATProjectListener>().ToList();

            dte = NewDte();
            ATServiceProvider.SetServiceProvider(this);

            foreach (var type in types.Where(t => t.IsPublic && !t.IsAbstract && t.IsSubclassOf(typeof(Package))))
            {
                var package = (Package)Activator.CreateInstance(type);
                package.SetSite(this);
                Packages.Add(package);
            }
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(SDTE))
                return dte;
            return serviceType.IsInstanceOfType(this) ? this : null;
        }

        public ICCompilerToolchain GetCCompilerToolchain(string name, string flavour)
        {
            return Toolchains.Where(t => t.Supported(name)).Select(t => t.Create(name)).OfType<ICCompilerToolchain>().FirstOrDefault();
        }

        private object NewDte()
        {
            // Only adding handlers is served. Removing an Opened or BeforeClosing handler throws
            // NotImplementedException here, unlike DTE's SolutionEvents, which allows removal.
            // Adding a handler to any other solution event throws as well.
            var solutionEvents = new Com(typeof(SolutionEvents))
                .On("add_Opened", a => opened = Delegate.Combine(opened, (Delegate)a[0]))
                .On("add_BeforeClosing", a => beforeClosing = Delegate.Combine(beforeClosing, (Delegate)a[0]));
            var events = new Com(typeof(Events))
                .On("get_SolutionEvents", a => solutionEvents.Object);
            var solution = new Com(typeof(Solution))
                .On("get_FullName", a => SolutionFile ?? "")
                .On("get_IsOpen", a => SolutionFile != null)
                .On("Close", a =>
                {
                    // The SaveFirst argument of Solution.Close is ignored and nothing is saved
                    // here, unlike DTE, which saves the solution first when that argument is true.
                    CloseSolution();
                    return null;
                })
                .On("Create", a => SolutionFile = Path.Combine((string)a[0], (string)a[1]))
                .On("AddFromFile", a => AddProject((string)a[0], true).Dte);
            // Windows.Item takes only the GUID string of a tool window made by
            // CreateToolWindowFrame. It does not take a numeric index as DTE's Windows.Item does,
            // and an unknown GUID gives ArgumentException.
            var windows = new Com(typeof(Windows))
                .On("Item", a => ToolWindow((string)a[0]));
            var itemOperations = new Com(typeof(ItemOperations))
                .On("OpenFile", a =>
                {
                    // No editor opens: the file name is only printed. The Window returned serves
                    // only Activate, which does nothing, unlike DTE's ItemOperations.OpenFile,
                    // which shows the file in an editor window.
                    Console.WriteLine("Opened in the editor: " + a[0]);
                    return new Com(typeof(Window)).On("Activate", b => null).Object;
                });

            return new Com(typeof(DTE), typeof(_DTE))
                .On("get_Solution", a => solution.Object)
                .On("get_Events", a => events.Object)
                .On("get_Windows", a => windows.Object)
                .On("get_ItemOperations", a => itemOperations.Object)
                .On("get_ActiveSolutionProjects", a => ActiveProject == null ? new object[0] : new object[] { ActiveProject.Dte })
                .Object;
        }

        private object ToolWindow(string guid)
        {
            Form form;
            if (!ToolWindows.TryGetValue(guid, out form))
                throw new ArgumentException("No tool window " + guid);

            // This Window serves only Visible and an Activate that does nothing. Caption, Close
            // and DTE's other Window members throw NotImplementedException.
            return new Com(typeof(Window))
                .On("get_Visible", a => form.Visible)
                .On("set_Visible", a => form.Visible = (bool)a[0])
                .On("Activate", a => null)
                .Object;
        }

        public object CreateToolWindowFrame(ToolWindowPane pane)
        {
            var form = new Form { Text = pane.Caption, Width = 320, Height = 480 };
            var control = (Control)pane.Window;

            control.Dock = DockStyle.Fill;
            form.Controls.Add(control);
            // Closing a tool window hides it
            form.FormClosing += (s, e) =>
            {
                e.Cancel = true;
                form.Hide();
            };
            ToolWindows["{" + pane.GetType().GUID + "}"] = form;

            // The frame serves only Show, which shows the form and returns 0 (S_OK). Hide,
            // CloseFrame and the other IVsWindowFrame members throw NotImplementedException
            // instead of acting on the form.
            return new Com(typeof(IVsWindowFrame))
                .On("Show", a =>
                {
                    form.Show();
                    Console.WriteLine("Tool window shown: " + pane.Caption);
                    return 0;
                })
                .Object;
        }

        private StudioProject AddProject(string path, bool saveSolution)
        {
            var project = new StudioProject(path);

            Projects.Add(project);
            ActiveProject = project;
            // The project's folder is the current folder, as it is for MSBuild during a build
            Directory.SetCurrentDirectory(project.ProjectFolder);
            if (saveSolution)
            {
                // Added with no solution open, the project gets a solution of its own
                SolutionFile = SolutionFile ?? Path.ChangeExtension(project.FullName, ".atsln");
                string folder = Path.GetDirectoryName(SolutionFile);
                File.WriteAllLines(SolutionFile, new[] { "Microsoft Visual Studio Solution File, Format Version 12.00", "# Atmel Studio Solution File, Format Version 11.00" }
                    .Concat(Projects.SelectMany(p => new[] {
                        "Project(\"{54F91283-7BC4-4236-8FF9-10F437C3AD48}\") = \"" + p.Name + "\", \"" + MakeRelative(folder, p.FullName) + "\", \"{" + Guid.NewGuid().ToString().ToUpper() + "}\"",
                        "EndProject" })));
            }
            Console.WriteLine("Project loaded: " + project.FullName);
            return project;
        }

        private static string MakeRelative(string folder, string path)
        {
            return path.StartsWith(folder + Path.DirectorySeparatorChar) ? path.Substring(folder.Length + 1).Replace('/', '\\') : path;
        }

        // Opens a solution (.atsln) or a project (.cproj) in a solution of its own
        public void Open(string path)
        {
            path = Path.GetFullPath(path);
            if (path.EndsWith(".atsln", StringComparison.OrdinalIgnoreCase))
            {
                SolutionFile = path;
                foreach (string line in File.ReadAllLines(path).Where(l => l.StartsWith("Project(")))
                {
                    string project = line.Split('"')[5].Replace('\\', Path.DirectorySeparatorChar);
                    AddProject(Path.Combine(Path.GetDirectoryName(path), project), false);
                }
                ActiveProject = Projects.FirstOrDefault();
            }
            else
            {
                SolutionFile = Path.ChangeExtension(path, ".atsln");
                AddProject(path, false);
            }
            if (opened != null)
                opened.DynamicInvoke();
        }

        public void CloseSolution()
        {
            if (SolutionFile == null)
                return;
            if (beforeClosing != null)
                beforeClosing.DynamicInvoke();
            Projects.Clear();
            ActiveProject = null;
            SolutionFile = null;
        }

        // Runs one user action on the project opened (or, for create, on the new project FILE.cproj)
        public bool Run(string file, string action, string[] args)
        {
            switch (action)
            {
                case "menu":
                    return Menu(args[0]);
                case "create":
                    Create(file, args[0], args.Skip(1));
                    return true;
                case "device":
                    ActiveProject.SetProperty("DeviceName", args[0]);
                    ActiveProject.Save();
                    Listeners.ForEach(l => l.OnDeviceChanged(new DeviceChangedEventArgs(ActiveProject)));
                    return true;
                case "upgrade":
                    Listeners.ForEach(l => l.OnBeforeProjectUpgrade(new ProjectUpgradeEventArgs(ActiveProject)));
                    ActiveProject.Save();
                    Console.WriteLine("Project upgraded: ToolchainName " + ActiveProject.ToolchainName);
                    return true;
                case "build":
                case "rebuild":
                case "clean":
                case "compile":
                    return Build(action, args);
                case "toolchain":
                    PrintToolchains();
                    return true;
            }
            throw new ArgumentException("Unknown action " + action);
        }

        // The PkgCmdIDList command NAME, its status queried as the menu does
        public OleMenuCommand Command(string name)
        {
            var assembly = typeof(CVMenus.CVMenusPackage).Assembly;
            var id = (uint)assembly.GetType("CVMenus.PkgCmdIDList").GetField(name).GetValue(null);
            var commandSet = (Guid)assembly.GetType("CVMenus.GuidList").GetField("guidCVMenusCmdSet").GetValue(null);

            foreach (IServiceProvider package in Packages)
            {
                var command = (OleMenuCommand)((IMenuCommandService)package.GetService(typeof(IMenuCommandService))).FindCommand(new CommandID(commandSet, (int)id));
                if (command == null)
                    continue;

                var status = command.OleStatus;
                return command;
            }
            throw new ArgumentException("No package handles the command " + name);
        }

        // Queries the status of the command NAME and runs it when it is visible
        public bool Menu(string name)
        {
            var command = Command(name);

            Console.WriteLine(name + ": Visible " + command.Visible + (command.Text != null ? ", Text \"" + command.Text + "\"" : ""));
            if (command.Visible)
                command.Invoke();
            return command.Visible;
        }

        // Atmel Studio's New Project for the CodeVisionAVR toolchain
        public void Create(string file, string device, IEnumerable<string> files)
        {
            var project = new StudioProject(file);

            project.SetProperty("Configuration", "Debug");
            project.SetProperty("ToolchainName", "com.JalvaTor.CodeVisionAVR.C");
            project.SetProperty("Language", "C");
            project.SetProperty("DeviceName", device);
            Directory.CreateDirectory(project.ProjectFolder);
            foreach (string source in files)
            {
                string path = Path.Combine(project.ProjectFolder, source);
                if (!File.Exists(path))
                    File.WriteAllText(path, "void main(void)\n{\n    while (1)\n    {\n    }\n}\n");
                project.AddFile(path);
            }
            project.Save();

            AddProject(project.FullName, true);
            Listeners.ForEach(l => l.OnProjectCreated(new ProjectCreatedEventArgs(ActiveProject)));
            ActiveProject.Save();
        }

        // Runs CVToolTask as the project's build does, then shows the navigation view
        public bool Build(string action, string[] files)
        {
            var project = ActiveProject;
            string configuration = project.Configuration;
            var task = new CVToolTask
            {
                BuildEngine = this,
                Device = project.DeviceName,
                Configuration = configuration,
                ToolchainSettings = project.GetProperty("ToolchainSettings", configuration),
                ToolchainName = project.ToolchainName,
                ToolchainFlavour = Flavour,
                AvrToolName = project.GetProperty("avrtool"),
                Clean = action == "clean",
                Rebuild = action == "rebuild",
                Compile = action == "compile",
                SelectedFiles = string.Join(" ", files.Select(f => "\"" + f + "\"")),
                ContentList = project.GetFiles().Select(f => (ITaskItem)new Microsoft.Build.Utilities.TaskItem(f)).ToArray()
            };

            BuildLog.Clear();
            bool succeeded = task.Execute();
            Console.WriteLine("========== " + action + " " + (succeeded ? "succeeded" : "failed") + " ==========");

            var navigation = GetCCompilerToolchain(project.ToolchainName, Flavour)
                .GetNavigationViewInformationProvider(Path.Combine(project.ProjectFolder, configuration), "Executable", project.Name);
            Print("Output Files");
            foreach (var output in navigation.GetOutputFiles())
                Print("    " + output.File + "  (" + output.AbsolutePath + ")");
            Print("Dependencies");
            foreach (var dependency in navigation.GetExternalDependencyFiles())
                Print("    " + dependency.File + "  (" + dependency.AbsolutePath + ")");
            return succeeded;
        }

        public void PrintToolchains()
        {
            foreach (var factory in Toolchains)
            {
                foreach (string name in factory.GetCreatableToolchainNames())
                {
                    var toolchain = (ICCompilerToolchain)factory.Create(name);
                    Console.WriteLine("Toolchain " + toolchain.Info.Name + ": " + toolchain.Info.Title + ", " + toolchain.Info.Category
                        + ", version " + toolchain.Info.Version + (factory.Supported(name) ? "" : ", not supported"));
                    Console.WriteLine("    " + toolchain.Compiler.Title + ": " + toolchain.Compiler.FullPath);
                    Console.WriteLine("    " + toolchain.Linker.Title + ": " + toolchain.Linker.FullPath);
                    Console.WriteLine("    " + toolchain.Assembler.Title + ": " + toolchain.Assembler.FullPath);
                    Console.WriteLine("    " + toolchain.PreprocessingAssembler.Title + ": " + toolchain.PreprocessingAssembler.FullPath);
                    Console.WriteLine("    " + toolchain.Archiver.Title + ": " + toolchain.Archiver.FullPath);
                    foreach (var package in factory.GetPackagesManager(name).Packages)
                        Console.WriteLine("    Package " + package.Name + ": " + package.Path);
                }
            }
        }

        // Ends when the tool windows shown are closed, or when Enter is pressed
        public void WaitForToolWindows()
        {
            if (!ToolWindows.Values.Any(f => f.Visible))
                return;

            Console.WriteLine("Close the tool windows, or press Enter, to close Atmel Studio.");
            var entered = new System.Threading.ManualResetEvent(false);
            new System.Threading.Thread(() =>
            {
                Console.In.ReadLine();
                entered.Set();
            }) { IsBackground = true }.Start();
            while (!entered.WaitOne(50) && ToolWindows.Values.Any(f => f.Visible))
                Application.DoEvents();
        }

        private void Print(string line)
        {
            BuildLog.Add(line);
            Console.WriteLine(line);
        }

        /// <summary>
        /// Always false here, whereas MSBuild reports the task's own ContinueOnError setting from
        /// the project.
        /// </summary>
        public bool ContinueOnError
        {
            get { return false; }
        }

        /// <summary>
        /// With no task node in a project file, line and column are always 0, where MSBuild gives
        /// the task's position in the project.
        /// </summary>
        public int LineNumberOfTaskNode
        {
            get { return 0; }
        }

        public int ColumnNumberOfTaskNode
        {
            get { return 0; }
        }

        public string ProjectFileOfTaskNode
        {
            get { return ActiveProject.FullName; }
        }

        /// <summary>
        /// Nothing is built: every request for another project returns false and leaves
        /// targetOutputs empty, unlike MSBuild, which builds the named targets.
        /// </summary>
        public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs)
        {
            return false;
        }

        /// <summary>
        /// Printed as file(line): error: message, without the column and error code that MSBuild's
        /// console logger shows.
        /// </summary>
        public void LogErrorEvent(BuildErrorEventArgs e)
        {
            Print(e.File + "(" + e.LineNumber + "): error: " + e.Message);
        }

        public void LogWarningEvent(BuildWarningEventArgs e)
        {
            Print(e.File + "(" + e.LineNumber + "): warning: " + e.Message);
        }

        /// <summary>
        /// Every message is printed whatever its Importance, whereas MSBuild's loggers filter
        /// messages by verbosity.
        /// </summary>
        public void LogMessageEvent(BuildMessageEventArgs e)
        {
            Print(e.Message);
        }

        public void LogCustomEvent(CustomBuildEventArgs e)
        {
            Print(e.Message);
        }
    }
}
