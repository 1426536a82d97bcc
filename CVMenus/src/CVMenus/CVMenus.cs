/*
 * Adds menu and toolbar commands to Atmel Studio. The commands call a native library through
 * P/Invoke to create, import and configure projects, run the code wizard, upload, show build
 * results and open the About and license dialogs. Initialize loads the native side first. It then
 * binds each ID from PkgCmdIDList to an execute handler, and some IDs also get a query-status
 * handler that hides the item unless the active project is flagged by GetActiveProject. Paths go
 * to native calls as byte arrays held in one shared static field. Flows that create a project end
 * in AddToSolution or AddProject. Solution open and close events restore and save the function
 * call tree window's visibility in the current user's registry.
 */
namespace CVMenus
{
    using Atmel.Studio.Services;
    using CVUtils;
    using EnvDTE;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using System;
    using System.ComponentModel.Design;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    using ToolchainProvider;

    /// <summary>
    /// The attributes register the package GUID, a single tabbed tool window for the function call
    /// tree, auto-loading under the given context GUID, the product entry, and the menu resource
    /// that must define every command ID bound in Initialize.
    /// </summary>
    [Guid(GuidList.guidCVMenusPkgString)]
    [ProvideToolWindow(typeof(FunctionCallTree), Style = VsDockStyle.Tabbed, Window = GuidList.guidFunctionCallTreeWin)]
    [PackageRegistration(UseManagedResourcesOnly = true)]
    [ProvideAutoLoad("{F1536EF8-92EC-443C-9ED7-FDADF150DA82}")]
    [InstalledProductRegistration("#110", "#112", "1.0", IconResourceID = 400)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    public abstract class CVMenusPackageBase : Package
    {
        /// <summary>
        /// Opened by CVAVRWebBtn1ExecuteHandler through shell execution.
        /// </summary>
        private const string HPWebSite = "http://www.vendor.example";

        /// <summary>
        /// Command codes passed to the native Task export by the About and license handlers.
        /// </summary>
        private const int CMD_ABOUT = 0;
        private const int CMD_IS_STANDARD = 1;
        private const int CMD_LICENSE_TRANSFER = 10;
        private const int CMD_LICENSE_UPGRADE = 11;

        /// <summary>
        /// Shared byte array for paths and device names sent to native calls. The constructor
        /// allocates 261 bytes, but the path flows replace it with the array
        /// ProjectUtils.GetPathBuffer returns. Being static, one array serves every instance and
        /// handler.
        /// </summary>
        private static byte[] buffer;

        // Kept so that the solution events stay hooked
        private SolutionEvents _solutionEvents;

        /// <summary>
        /// Opened under HKEY_CURRENT_USER with CreateSubKey, so the key is created the first time
        /// it is read or written.
        /// </summary>
        private const string EXTENSION_REG_KEY = @"Software\HP CytaNex\AtmelStudioExtension\CodeVisionAVR\General";
        /// <summary>
        /// Value name holding the tree window's visibility: 1 when it was visible at the last
        /// solution close, 0 when it was hidden.
        /// </summary>
        private const string FUNC_TREE_VISIBLE_REG_KEY = "FunctionCallTreeVisible";

        /// <summary>
        /// Native exports use stdcall, and byte arrays are marshalled as pointers to their first
        /// element, so a null array passes a null pointer. Initialize calls LoadCV before it binds
        /// any command handler.
        /// </summary>
        [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
        [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
        [DllImport("cvavrvs.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void LoadCV();

        /// <summary>
        /// ExecWizardSolution treats a nonzero return as success and reads the first array back as
        /// a NUL-terminated path. ExecWizardTool passes only the second array, filled with a device
        /// name.
        /// </summary>
        [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
        [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
        [DllImport("cvavrvs.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int WizardExecute([MarshalAs(UnmanagedType.LPArray)] byte[] atProjectPath,
                                               [MarshalAs(UnmanagedType.LPArray)] byte[] PreferedChip);

        /// <summary>
        /// NewCVProject treats a nonzero return as success and then returns the chosen .cproj path.
        /// </summary>
        [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
        [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
        [DllImport("cvavrvs.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int NewProject([MarshalAs(UnmanagedType.LPArray)] byte[] atProjectPath);

        /// <summary>
        /// ImportCVProject treats a nonzero return as success and then assumes a .cproj beside the
        /// .prj, with the same base name.
        /// </summary>
        [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
        [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
        [DllImport("cvavrvs.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int ImportProject([MarshalAs(UnmanagedType.LPArray)] byte[] atProjectPath);

        [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
        [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
        [DllImport("cvavrvs.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int ConfigureProject([MarshalAs(UnmanagedType.LPArray)] byte[] atProjectPath, int BuildConfiguration);

        /// <summary>
        /// Receives the .prj path and the build configuration number, or null and 0 when no flagged
        /// project is active.
        /// </summary>
        [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
        [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
        [DllImport("cvavrvs.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void UploadToArduino([MarshalAs(UnmanagedType.LPArray)] byte[] atProjectPath, int BuildConfiguration);

        /// <summary>
        /// Called with the same arguments as UploadToArduino, and with 1 as the last argument on
        /// both call paths.
        /// </summary>
        [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
        [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
        [DllImport("cvavrvs.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void UploadToBootloader([MarshalAs(UnmanagedType.LPArray)] byte[] atProjectPath,
                                                      int BuildConfiguration,
                                                      int CalledFromAtmelStudio);

        /// <summary>
        /// Receives the .prj path of a flagged active project.
        /// </summary>
        [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
        [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
        [DllImport("cvavrvs.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern void DisplayBuildResult([MarshalAs(UnmanagedType.LPArray)] byte[] atProjectPath);

        /// <summary>
        /// Takes one of the CMD_ codes; every caller here ignores the return value.
        /// </summary>
        [SuppressMessage("Microsoft.Interoperability", "CA1401:PInvokesShouldNotBeVisible")]
        [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
        [DllImport("cvavrvs.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int Task(int command);

        public CVMenusPackageBase()
        {
            // Each new instance replaces the static array with a fresh 261-byte one, the length
            // ExecWizardTool clears before it copies a device name in.
            buffer = new byte[261];
        }

        /// <summary>
        /// Wraps the handler in an OleMenuCommand under the package's command-set GUID; CommandID
        /// takes an int, hence the cast from uint. The optional query-status handler runs before
        /// the IDE shows the item and may change its visibility and text.
        /// </summary>
        private static void AddCommand(OleMenuCommandService mcs, uint commandId, EventHandler handler, EventHandler queryStatusHandler = null)
        {
            OleMenuCommand menuItem = new OleMenuCommand(handler, new CommandID(GuidList.guidCVMenusCmdSet, (int)commandId));
            if (queryStatusHandler != null)
            {
                menuItem.BeforeQueryStatus += queryStatusHandler;
            }
            mcs.AddCommand(menuItem);
        }

        protected override void Initialize()
        {
            // The tools directory is set up and the native library loaded before any command is
            // bound, so no handler can run before both are done.
            base.Initialize();

            ProjectUtils.InitCVToolsDir();
            LoadCV();

            // Add our command handlers for menu (commands must exist in the .vsct file)
            OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
            // Without the menu service no handlers are bound at all.
            if (null != mcs)
            {
                // Menu and toolbar variants of a command share one handler. Only commands that
                // depend on the active project get a query-status handler.
                AddCommand(mcs, PkgCmdIDList.NewProjectCVBtn1, NewProjectCVBtn1ExecuteHandler);
                AddCommand(mcs, PkgCmdIDList.NewProjectCVToolbarBtn1, NewProjectCVBtn1ExecuteHandler);
                AddCommand(mcs, PkgCmdIDList.NewProjectCWBtn1, NewProjectCWBtn1ExecuteHandler);
                AddCommand(mcs, PkgCmdIDList.NewProjectCWToolbarBtn1, NewProjectCWBtn1ExecuteHandler);
                AddCommand(mcs, PkgCmdIDList.AddProjectCVBtn1, AddProjectCVBtn1ExecuteHandler, AddProjectCVBtn1BeforeQueryStatusHandler);
                AddCommand(mcs, PkgCmdIDList.AddProjectCWBtn1, AddProjectCWBtn1ExecuteHandler, AddProjectCWBtn1BeforeQueryStatusHandler);
                AddCommand(mcs, PkgCmdIDList.ImportCVProjectBtn1, ImportCVProjectBtn1ExecuteHandler);
                AddCommand(mcs, PkgCmdIDList.ToolsCWBtn1, ToolsCWBtn1ExecuteHandler);
                AddCommand(mcs, PkgCmdIDList.ToolsCWBtn1Toolbar, ToolsCWBtn1ExecuteHandler);
                AddCommand(mcs, PkgCmdIDList.ToolsUploadArduinoBtn1, ToolsUploadArduinoBtn1ExecuteHandler);
                AddCommand(mcs, PkgCmdIDList.ToolsUploadArduinoBtn1Toolbar, ToolsUploadArduinoBtn1ExecuteHandler);
                AddCommand(mcs, PkgCmdIDList.ToolsUploadBootloaderBtn1, ToolsUploadBootloaderBtn1ExecuteHandler);
                AddCommand(mcs, PkgCmdIDList.ToolsUploadBootloaderBtn1Toolbar, ToolsUploadBootloaderBtn1ExecuteHandler);
                AddCommand(mcs, PkgCmdIDList.ToolsLCDVisionBtn1, ToolsLCDVisionBtn1ExecuteHandler);
                AddCommand(mcs, PkgCmdIDList.ToolsLCDVisionBtn1Toolbar, ToolsLCDVisionBtn1ExecuteHandler);
                AddCommand(mcs, PkgCmdIDList.ToolsCVTerminalBtn1, ToolsCVTerminalBtn1ExecuteHandler);
                AddCommand(mcs, PkgCmdIDList.ToolsCVTerminalBtn1Toolbar, ToolsCVTerminalBtn1ExecuteHandler);
                AddCommand(mcs, PkgCmdIDList.DisplayBuildInfoBtn1, DisplayBuildInfoBtn1ExecuteHandler, DisplayBuildInfoBtn1BeforeQueryStatusHandler);
                AddCommand(mcs, PkgCmdIDList.DisplayFunctionCallTreeBtn1, DisplayFunctionCallTreeBtn1ExecuteHandler, DisplayFunctionCallTreeBtn1BeforeQueryStatusHandler);
                AddCommand(mcs, PkgCmdIDList.ProjectConfigureBtn1, ProjectConfigureBtn1ExecuteHandler, ProjectConfigureBtn1BeforeQueryStatusHandler);
                AddCommand(mcs, PkgCmdIDList.CVAVRHelpBtn1, CVAVRHelpBtn1ExecuteHandler);
                AddCommand(mcs, PkgCmdIDList.AboutCVAVRBtn1, AboutCVAVRBtn1ExecuteHandler);
                AddCommand(mcs, PkgCmdIDList.CVAVRWebBtn1, CVAVRWebBtn1ExecuteHandler);
                AddCommand(mcs, PkgCmdIDList.LicenseTransferBtn1, LicenseTransferBtn1ExecuteHandler);
                AddCommand(mcs, PkgCmdIDList.LicenseUpgradeBtn1, LicenseUpgradeBtn1ExecuteHandler);
            }

            DTE dte = GetService(typeof(SDTE)) as DTE;
            if (dte != null)
            {
                _solutionEvents = dte.Events.SolutionEvents;
                // Opened restores the call tree window from the saved setting; BeforeClosing saves
                // that setting and hides the window.
                _solutionEvents.Opened += _solutionEvents_SolutionEvents_Opened;
                _solutionEvents.BeforeClosing += _solutionEvents_BeforeClosing;
            }
        }

        /// <summary>
        /// Starts an external program without a shell or window, with standard output redirected,
        /// and neither waits for it nor reads its output. A start failure, such as a missing file,
        /// is shown in a message box instead of being thrown. An empty workdir leaves the current
        /// process directory in effect.
        /// </summary>
        private static void ExecuteCommand(string command, string parameters, string workdir)
        {
            try
            {
                new System.Diagnostics.Process()
                {
                    StartInfo =
                    {
                        FileName = command,
                        Arguments = parameters,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true,
                        WorkingDirectory = workdir
                    }
                }.Start();
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message, "Error");
            }
        }

        /// <summary>
        /// Opens in a code view the first file that GetStudioProjFileList collects from the active
        /// project, then focuses it. It does nothing unless the project is flagged. An empty list
        /// makes the index throw inside the try, so that case returns quietly, as does a failed
        /// open.
        /// </summary>
        private static void OpenFirstFile(DTE dte)
        {
            bool IsCodeVisionProject = false;
            var proj = ProjectUtils.GetActiveProject(ref IsCodeVisionProject);

            if (!IsCodeVisionProject || (proj == null))
                return;

            var ProjectFilesList = new System.Collections.Generic.List<string>();
            ProjectUtils.GetStudioProjFileList(proj.ProjectItems, ref ProjectFilesList);

            Window wnd;
            try
            {
                wnd = dte.ItemOperations.OpenFile(ProjectFilesList[0], EnvDTE.Constants.vsViewKindCode);
            }
            catch
            {
                return;
            }

            wnd.Activate(); //to focus on it
        }

        /// <summary>
        /// Used by the Add Project commands to put a project into the solution that is already
        /// open, without prompting. An empty path, or no open solution (an empty
        /// Solution.FullName), makes it do nothing.
        /// </summary>
        private static void AddProject(string atProjectPath)
        {
            if (!String.IsNullOrEmpty(atProjectPath))
            {
                //_DTE Type of the return value != interface (so EnvDTE._DTE no used)
                DTE dte = ATServiceProvider.GetServiceProvider().GetService(typeof(SDTE)) as DTE;

                if ((dte != null) && (!String.IsNullOrEmpty(dte.Solution.FullName)))
                {
                    //Dependency reloading lead to start another instance of DebugTool
                    //Usefull only when new solution is opened and AddFromFile is called several times
                    //This DisableAddDependencies need AVRDebugTool v1.11 or over
                    ToolchainProvider.CVAVRConfig.DisableAddDependencies();

                    // With false as the second argument, AddFromFile adds the project to the
                    // current solution instead of replacing it. Dependency adding is disabled only
                    // around this call.
                    dte.Solution.AddFromFile(atProjectPath, false);

                    //Enable AddFromFile to update dependencies
                    ToolchainProvider.CVAVRConfig.AllowAddDependencies();

                    OpenFirstFile(dte);
                }
            }
        }

        /// <summary>
        /// Puts a project created or imported by the native side into a solution after asking the
        /// user where it goes. If a solution is open and the user answers Yes to the first prompt,
        /// the project joins that solution. Otherwise a second prompt offers a new .atsln through a
        /// save dialog. Every other branch closes the open solution without saving, and AddFromFile
        /// is still called afterwards.
        /// </summary>
        private static void AddToSolution(string atProjectPath, bool updateBuildConfig)
        {
            if (!String.IsNullOrEmpty(atProjectPath))
            {
                //Dependency reloading lead to start another instance of DebugTool
                //Usefull only when new solution is opened and AddFromFile is called several times
                //This DisableAddDependencies need AVRDebugTool v1.11 or over
                DTE dte = ATServiceProvider.GetServiceProvider().GetService(typeof(SDTE)) as DTE;

                if (dte != null)
                {
                    Solution solution = dte.Solution;
                    String solutionName = System.IO.Path.GetFileNameWithoutExtension(atProjectPath);
                    // Dependency adding stays disabled through the prompts and the AddFromFile
                    // call, and is re-enabled right after AddFromFile.
                    ToolchainProvider.CVAVRConfig.DisableAddDependencies();

                    // With no solution open, the short-circuit OR skips the first prompt and goes
                    // straight to the new-solution question. Answering Yes to the first prompt
                    // skips the whole block.
                    if ((!solution.IsOpen)
                        || (DialogResult.Yes != MessageBox.Show("Do you wish to add the project: '" + solutionName + "'\r\nto the currently opened solution?",
                                                                                             "Confirmation", MessageBoxButtons.YesNo, MessageBoxIcon.Question)))
                    {
                        //close current solution question
                        if (DialogResult.Yes == MessageBox.Show("Do you wish to create a new solution for the project: '" + solutionName + "' ?",
                                                                                             "Confirmation",
                                                                                             MessageBoxButtons.YesNo,
                                                                                             MessageBoxIcon.Question))
                        {
                            SaveFileDialog saveFileDialog1 = new SaveFileDialog();

                            saveFileDialog1.Title = "Create Atmel Studio Solution";
                            saveFileDialog1.DefaultExt = ".atsln";
                            saveFileDialog1.Filter = "Atmel Studio solution files (*.atsln)|*.atsln";
                            saveFileDialog1.InitialDirectory = System.IO.Path.GetDirectoryName(atProjectPath);

                            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                            {
                                if (solution.IsOpen)
                                {
                                    //Close current solution. If its the same than atProjectPath it will be closed anyway
                                    solution.Close(false);
                                }

                                // Solution.Create takes the folder and the file name separately,
                                // so C:\p\Demo.atsln becomes C:\p and Demo.atsln.
                                solution.Create(System.IO.Path.GetDirectoryName(saveFileDialog1.FileName), System.IO.Path.GetFileName(saveFileDialog1.FileName));
                            }
                            else
                            {
                                if (solution.IsOpen)
                                {
                                    //Close current solution. If its the same than atProjectPath it will be closed anyway
                                    solution.Close(false);
                                }
                            }
                        }
                        else
                        {
                            if (solution.IsOpen)
                            {
                                //Close current solution. If its the same than atProjectPath it will be closed anyway
                                solution.Close(false);
                            }
                        }
                    }

                    solution.AddFromFile(atProjectPath, false);

                    //Enable AddFromFile to update dependencies
                    ToolchainProvider.CVAVRConfig.AllowAddDependencies();

                    // IsOpen is checked again because the branches above may have closed the
                    // solution and not created a new one.
                    if (updateBuildConfig && solution.IsOpen)
                    {
                        bool IsCodeVisionProject = false;
                        var proj = ProjectUtils.GetActiveProject(ref IsCodeVisionProject);

                        if ((proj != null) && IsCodeVisionProject)
                        {
                            // The .prj is expected beside the project file with the same base
                            // name, so Demo.cproj maps to Demo.prj. UPDATE.ALL refreshes the
                            // Studio project from it.
                            ToolchainProvider.PrjFileUpdater PrjFile = new ToolchainProvider.PrjFileUpdater(System.IO.Path.ChangeExtension(proj.FullName, ".prj"));
                            if (PrjFile != null)
                                PrjFile.UpdateStudioProject(proj, ToolchainProvider.PrjFileUpdater.UPDATE.ALL);
                        }
                    }

                    OpenFirstFile(dte);
                }
            }
        }

        /// <summary>
        /// Runs only when the active project is flagged. A missing value defaults to 1, so the tree
        /// is shown on first use. Any nonzero value shows the window and fills it.
        /// </summary>
        protected virtual void _solutionEvents_SolutionEvents_Opened()
        {
            bool IsCodeVisionProject = false;
            var proj = ProjectUtils.GetActiveProject(ref IsCodeVisionProject);

            if (!IsCodeVisionProject || (proj == null))
                return;

            var RegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(EXTENSION_REG_KEY);
            // BeforeClosing stores an int, which reads back as a boxed int for this cast.
            bool isTreeVisible = ((int)RegKey.GetValue(FUNC_TREE_VISIBLE_REG_KEY, 1/*>0 = true*/)) != 0;
            RegKey.Close();
            if (isTreeVisible)
            {
                ShowFunctionCallTree();
                FunctionCallTreeView.DisplayFunctionCallTree(true);
            }
        }

        /// <summary>
        /// Clears the tree's contents before anything else. If the tool window exists, it saves
        /// whether the window was visible and then hides it. Any exception from Windows.Item leaves
        /// wnd null, so nothing is saved and the earlier setting stays.
        /// </summary>
        protected virtual void _solutionEvents_BeforeClosing()
        {
            FunctionCallTreeView.ClearFunctionCallTree();

            DTE dte = ATServiceProvider.GetServiceProvider().GetService(typeof(SDTE)) as DTE;

            if (dte != null)
            {
                Window wnd = null;
                try
                {
                    wnd = dte.Windows.Item(GuidList.guidFunctionCallTreeItem);
                }
                catch { }
                if (wnd != null)
                {
                    var RegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(EXTENSION_REG_KEY);
                    RegKey.SetValue(FUNC_TREE_VISIBLE_REG_KEY, wnd.Visible ? 1 : 0);
                    RegKey.Close();
                    wnd.Visible = false;
                }
            }
        }

        /// <summary>
        /// Asks for a .cproj path and has the native NewProject create the project. It returns that
        /// path on a nonzero result, and an empty string on cancel or failure, which AddToSolution
        /// and AddProject take as nothing to add.
        /// </summary>
        private static string NewCVProject()
        {
            bool ProjectActive = false;
            var InitDir = ProjectUtils.GetInitialDir(ref ProjectActive);

            SaveFileDialog saveFileDialog1 = new SaveFileDialog();

            saveFileDialog1.Title = "Create Atmel Studio Project";
            saveFileDialog1.DefaultExt = ".cproj";
            saveFileDialog1.Filter = "Atmel Studio project files (*.cproj)|*.cproj";
            saveFileDialog1.InitialDirectory = InitDir;

            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // When a project is active, the process working directory is moved to
                // GetInitialDir's result before the native call.
                if (ProjectActive)
                {
                    System.IO.Directory.SetCurrentDirectory(InitDir);
                }

                buffer = ProjectUtils.GetPathBuffer(saveFileDialog1.FileName);

                if (NewProject(buffer) != 0)
                {
                    return saveFileDialog1.FileName;
                }
            }

            return "";
        }

        protected virtual void NewProjectCVBtn1ExecuteHandler(object sender, EventArgs e)
        {
            AddToSolution(NewCVProject(), false);
        }

        /// <summary>
        /// Runs the native wizard with the initial directory in the shared array and, on a nonzero
        /// result, returns the text the array then holds. On a zero result it returns an empty
        /// string. The StringBuilder receives at most one append.
        /// </summary>
        private static string ExecWizardSolution()
        {
            bool ProjectActive = false;
            var InitDir = ProjectUtils.GetInitialDir(ref ProjectActive);

            if (ProjectActive)
            {
                System.IO.Directory.SetCurrentDirectory(InitDir);
            }

            var Result = new System.Text.StringBuilder();

            buffer = ProjectUtils.GetPathBuffer(InitDir);

            if (WizardExecute(buffer, null) != 0)
            {
                // Decodes the whole array with the system ANSI code page, so trailing zero bytes
                // become NUL characters. Cutting at the first one turns "C:\p\a.cproj" plus zeros
                // into "C:\p\a.cproj". With no NUL, the full text is kept.
                InitDir = System.Text.Encoding.Default.GetString(buffer);
                var i = InitDir.IndexOf('\0');
                if (i >= 0)
                {
                    InitDir = InitDir.Substring(0, i);
                }

                Result.Append(InitDir);
            }

            return Result.ToString();
        }

        protected virtual void NewProjectCWBtn1ExecuteHandler(object sender, EventArgs e)
        {
            AddToSolution(ExecWizardSolution(), false);
        }

        protected virtual void AddProjectCVBtn1ExecuteHandler(object sender, EventArgs e)
        {
            AddProject(NewCVProject());
        }

        /// <summary>
        /// Shows the item whenever any project is active, flagged or not; the ref flag is filled
        /// but not read.
        /// </summary>
        protected virtual void AddProjectCVBtn1BeforeQueryStatusHandler(object sender, EventArgs e)
        {
            OleMenuCommand menuCommand = sender as OleMenuCommand;

            if (menuCommand != null)
            {
                bool IsCodeVisionProject = false;
                menuCommand.Visible = ProjectUtils.GetActiveProject(ref IsCodeVisionProject) != null;
            }
        }

        protected virtual void AddProjectCWBtn1ExecuteHandler(object sender, EventArgs e)
        {
            AddProject(ExecWizardSolution());
        }

        /// <summary>
        /// Same visibility rule as the menu item for adding a new project.
        /// </summary>
        protected virtual void AddProjectCWBtn1BeforeQueryStatusHandler(object sender, EventArgs e)
        {
            OleMenuCommand menuCommand = sender as OleMenuCommand;

            if (menuCommand != null)
            {
                bool IsCodeVisionProject = false;
                menuCommand.Visible = ProjectUtils.GetActiveProject(ref IsCodeVisionProject) != null;
            }
        }

        /// <summary>
        /// Converts a chosen .prj through the native ImportProject and returns the path with the
        /// extension swapped, so D:\w\demo.prj gives D:\w\demo.cproj. It returns an empty string on
        /// cancel or a zero result.
        /// </summary>
        private static string ImportCVProject()
        {
            bool ProjectActive = false;
            var InitDir = ProjectUtils.GetInitialDir(ref ProjectActive);

            OpenFileDialog openFileDialog1 = new OpenFileDialog();

            openFileDialog1.Title = "Import CodeVisionAVR V2 Project";
            openFileDialog1.DefaultExt = ".prj";
            openFileDialog1.Filter = "CodeVisionAVR V2 project files (*.prj)|*.prj";

            openFileDialog1.InitialDirectory = InitDir;

            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                if (ProjectActive)
                {
                    System.IO.Directory.SetCurrentDirectory(InitDir);
                }

                buffer = ProjectUtils.GetPathBuffer(openFileDialog1.FileName);

                if (ImportProject(buffer) != 0)
                {
                    return System.IO.Path.ChangeExtension(openFileDialog1.FileName, ".cproj");
                }
            }

            return "";
        }

        protected virtual void ImportCVProjectBtn1ExecuteHandler(object sender, EventArgs e)
        {
            // true makes AddToSolution refresh the imported project's settings from its .prj after
            // adding it.
            AddToSolution(ImportCVProject(), true);
        }

        /// <summary>
        /// With an active project, runs the wizard for its device. The project need not be flagged;
        /// that case only shows a warning first. With no active project it falls back to the
        /// new-project wizard and adds the result to a solution.
        /// </summary>
        private static void ExecWizardTool()
        {
            bool IsCodeVisionProject = false;
            var proj = ProjectUtils.GetActiveProject(ref IsCodeVisionProject);

            if (proj != null)
            {
                if (!IsCodeVisionProject)
                {
                    MessageBox.Show("CodeWizardAVR can be used only for CodeVisionAVR C compiler projects.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                // Zeroes the first 261 bytes so that whatever follows the copied name stays zero
                // and ends the string.
                Array.Clear(buffer, 0, 261);
                var DeviceName = proj.Properties.Item("DeviceName").Value.ToString();

                if (!String.IsNullOrEmpty(DeviceName))
                {
                    var encoding = Encoding.ASCII;

                    // A 10-character device name fills bytes 0 to 9 and byte 10 stays zero. If the
                    // name is empty, the wizard runs with both arguments null.
                    Buffer.BlockCopy(encoding.GetBytes(DeviceName), 0, buffer, 0, encoding.GetByteCount(DeviceName));

                    WizardExecute(null, buffer);
                    return;
                }
                WizardExecute(null, null);
            }
            else
            {
                AddToSolution(ExecWizardSolution(), false);
            }
        }

        protected virtual void ToolsCWBtn1ExecuteHandler(object sender, EventArgs e)
        {
            ProjectUtils.InitCVToolsDir();
            ExecWizardTool();
        }

        /// <summary>
        /// Uploads with the .prj path and current build configuration of a flagged active project;
        /// otherwise it calls with a null path and configuration 0.
        /// </summary>
        private static void UploadArduinoTool()
        {
            bool IsCodeVisionProject = false;
            var proj = ProjectUtils.GetActiveProject(ref IsCodeVisionProject);

            if ((proj != null) && IsCodeVisionProject)
            {
                buffer = ProjectUtils.GetPathBuffer(System.IO.Path.ChangeExtension(proj.FullName, ".prj"));
                UploadToArduino(buffer, ProjectUtils.GetCurrentBuildConfigurationInt());

                return;
            }

            UploadToArduino(null, 0);
        }

        protected virtual void ToolsUploadArduinoBtn1ExecuteHandler(object sender, EventArgs e)
        {
            ProjectUtils.InitCVToolsDir();
            UploadArduinoTool();
        }

        /// <summary>
        /// Follows the same selection as UploadArduinoTool and passes 1 as the last argument on
        /// both paths.
        /// </summary>
        private static void UploadBootloaderTool()
        {
            bool IsCodeVisionProject = false;
            var proj = ProjectUtils.GetActiveProject(ref IsCodeVisionProject);

            if ((proj != null) && IsCodeVisionProject)
            {
                buffer = ProjectUtils.GetPathBuffer(System.IO.Path.ChangeExtension(proj.FullName, ".prj"));
                UploadToBootloader(buffer, ProjectUtils.GetCurrentBuildConfigurationInt(), 1);

                return;
            }

            UploadToBootloader(null, 0, 1);
        }

        protected virtual void ToolsUploadBootloaderBtn1ExecuteHandler(object sender, EventArgs e)
        {
            ProjectUtils.InitCVToolsDir();
            UploadBootloaderTool();
        }

        protected virtual void ToolsLCDVisionBtn1ExecuteHandler(object sender, EventArgs e)
        {
            ProjectUtils.InitCVToolsDir();
            // With an empty working directory the tool starts in the current process directory,
            // which the project flows may have moved with SetCurrentDirectory.
            ExecuteCommand(ProjectUtils.CVToolsDir + "lcdvision.exe", "", "");
        }

        protected virtual void ToolsCVTerminalBtn1ExecuteHandler(object sender, EventArgs e)
        {
            ProjectUtils.InitCVToolsDir();
            ExecuteCommand(ProjectUtils.CVToolsDir + "cvterminal.exe", "", "");
        }

        /// <summary>
        /// Shows native build results only for a flagged active project; otherwise it does nothing.
        /// </summary>
        private static void DisplayBuildInformation()
        {
            bool IsCodeVisionProject = false;
            var proj = ProjectUtils.GetActiveProject(ref IsCodeVisionProject);

            if (proj != null)
            {
                if (IsCodeVisionProject)
                {
                    buffer = ProjectUtils.GetPathBuffer(System.IO.Path.ChangeExtension(proj.FullName, ".prj"));
                    DisplayBuildResult(buffer);
                }
            }
        }

        protected virtual void DisplayBuildInfoBtn1ExecuteHandler(object sender, EventArgs e)
        {
            DisplayBuildInformation();
        }

        /// <summary>
        /// Relabels the item with the project name and shows it only for a flagged project.
        /// </summary>
        protected virtual void DisplayBuildInfoBtn1BeforeQueryStatusHandler(object sender, EventArgs e)
        {
            OleMenuCommand menuCommand = sender as OleMenuCommand;

            if (menuCommand != null)
            {
                bool IsCodeVisionProject = false;
                var proj = ProjectUtils.GetActiveProject(ref IsCodeVisionProject);

                if (IsCodeVisionProject)
                {
                    menuCommand.Text = "Build Information for " + proj.Name;
                    menuCommand.Visible = true;
                }
                else
                    menuCommand.Visible = false;
            }
        }

        /// <summary>
        /// Throws NotSupportedException when the pane or its frame can't be obtained.
        /// ErrorHandler.ThrowOnFailure turns a failing result from Show into an exception. Neither
        /// caller catches these.
        /// </summary>
        private void ShowFunctionCallTree()
        {
            // Get the instance number 0 of this tool window. This window is single instance
            // so this instance is actually the only one. The last flag is set to true so that
            // if the tool window does not exists it will be created.
            ToolWindowPane window = this.FindToolWindow(typeof(FunctionCallTree), 0, true);
            if ((null == window) || (null == window.Frame))
            {
                throw new NotSupportedException("Can't create the Function Call Tree window.");
            }
            ErrorHandler.ThrowOnFailure(((IVsWindowFrame)window.Frame).Show());
        }

        /// <summary>
        /// Shows the tree only for a flagged project that has a .fct file with the project's base
        /// name beside it. The query-status handler below uses the same test to decide whether to
        /// show the item.
        /// </summary>
        protected virtual void DisplayFunctionCallTreeBtn1ExecuteHandler(object sender, EventArgs e)
        {
            bool IsCodeVisionProject = false;
            var proj = ProjectUtils.GetActiveProject(ref IsCodeVisionProject);

            if (proj != null)
            {
                var FctFileName = System.IO.Path.ChangeExtension(proj.FullName, ".fct");

                if (IsCodeVisionProject && System.IO.File.Exists(FctFileName))
                {
                    ShowFunctionCallTree();
                    FunctionCallTreeView.DisplayFunctionCallTree(true);
                }
            }
        }

        protected virtual void DisplayFunctionCallTreeBtn1BeforeQueryStatusHandler(object sender, EventArgs e)
        {
            OleMenuCommand menuCommand = sender as OleMenuCommand;

            if (menuCommand != null)
            {
                bool IsCodeVisionProject = false;
                var proj = ProjectUtils.GetActiveProject(ref IsCodeVisionProject);

                if (IsCodeVisionProject && System.IO.File.Exists(System.IO.Path.ChangeExtension(proj.FullName, ".fct")))
                {
                    menuCommand.Text = "Function Call Tree for " + proj.Name;
                    menuCommand.Visible = true;
                }
                else
                    menuCommand.Visible = false;
            }
        }

        protected virtual void ProjectConfigureBtn1ExecuteHandler(object sender, EventArgs e)
        {
            ProjectUtils.ConfigureCVProject();
        }

        /// <summary>
        /// Shown and relabelled only for a flagged project, like the build information item.
        /// </summary>
        protected virtual void ProjectConfigureBtn1BeforeQueryStatusHandler(object sender, EventArgs e)
        {
            OleMenuCommand menuCommand = sender as OleMenuCommand;

            if (menuCommand != null)
            {
                bool IsCodeVisionProject = false;
                var proj = ProjectUtils.GetActiveProject(ref IsCodeVisionProject);

                if (IsCodeVisionProject)
                {
                    menuCommand.Text = "Configure " + proj.Name;
                    menuCommand.Visible = true;
                }
                else
                    menuCommand.Visible = false;
            }
        }

        protected virtual void CVAVRHelpBtn1ExecuteHandler(object sender, EventArgs e)
        {
            // Process.Start with a file path opens the help file in its associated viewer.
            System.Diagnostics.Process.Start(ProjectUtils.CVToolsDir + "cvavr.chm");
        }

        protected virtual void AboutCVAVRBtn1ExecuteHandler(object sender, EventArgs e)
        {
            // Opens the native About dialog through the CMD_ABOUT code.
            Task(CMD_ABOUT);
        }

        protected virtual void CVAVRWebBtn1ExecuteHandler(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(HPWebSite);
        }

        /// <summary>
        /// The license handlers differ only in the CMD_ code they pass to Task.
        /// </summary>
        protected virtual void LicenseTransferBtn1ExecuteHandler(object sender, EventArgs e)
        {
            Task(CMD_LICENSE_TRANSFER);
        }

        protected virtual void LicenseUpgradeBtn1ExecuteHandler(object sender, EventArgs e)
        {
            Task(CMD_LICENSE_UPGRADE);
        }
    }
}
