namespace CVUtils
{
    using Atmel.Studio.Services;
    using CVMenus;
    using EnvDTE;
    using Microsoft.VisualStudio.Shell.Interop;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using ToolchainProvider;

    /// <summary>
    /// The active Atmel Studio project as the CodeVisionAVR extension needs it, and the folder of
    /// the CodeVisionAVR tools.
    /// </summary>
    public static class ProjectUtils
    {
        /// <summary>
        /// Compared exactly, case-sensitive, with the handle's ToolchainName and with the project's
        /// ToolchainName property.
        /// </summary>
        private const string CVAVRToolchainName = "com.JalvaTor.CodeVisionAVR.C";

        // Folder of the CodeVisionAVR tools, with a trailing separator
        public static string CVToolsDir;

        public static void InitCVToolsDir()
        {
            // The tools are taken from the folder of this assembly; the trailing separator lets
            // callers append a file name, as CVAVRExePath does.
            CVToolsDir = Path.GetDirectoryName(typeof(ProjectUtils).Assembly.Location) + Path.DirectorySeparatorChar;
        }

        public static bool IsCVAVRToolChain(IProjectHandle handle)
        {
            return (handle != null) && CVAVRToolchainName.Equals(handle.ToolchainName);
        }

        /// <summary>
        /// The active project, or null; isCodeVision tells if it is a CodeVisionAVR project.
        /// </summary>
        public static Project GetActiveProject(ref bool isCodeVision)
        {
            isCodeVision = false;

            DTE dte = ATServiceProvider.GetServiceProvider().GetService(typeof(SDTE)) as DTE;
            Array projects = (dte != null) ? dte.ActiveSolutionProjects as Array : null;

            if ((projects == null) || (projects.Length == 0))
                return null;

            // Only the first of the active solution projects is used.
            Project proj = projects.GetValue(0) as Project;
            if (proj != null)
                isCodeVision = CVAVRToolchainName.Equals(proj.Properties.Item("ToolchainName").Value);
            return proj;
        }

        public static string GetCurrentBuildConfiguration()
        {
            bool IsCodeVisionProject = false;
            var proj = GetActiveProject(ref IsCodeVisionProject);

            // With no active project Debug is assumed, which matches 0 in
            // GetCurrentBuildConfigurationInt.
            if (proj == null)
                return "Debug";
            return proj.ConfigurationManager.ActiveConfiguration.ConfigurationName;
        }

        // 0 Debug, 1 Release
        public static int GetCurrentBuildConfigurationInt()
        {
            // Any name other than Release, in any case, maps to 0, so custom configurations count
            // as Debug.
            return GetCurrentBuildConfiguration().Equals("Release", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
        }

        public static void GetStudioProjFileList(ProjectItems items, ref List<string> fileList)
        {
            foreach (ProjectItem item in items)
            {
                if (item.Kind == EnvDTE.Constants.vsProjectItemKindPhysicalFile)
                {
                    // FileNames is indexed from 1 in the automation model.
                    fileList.Add(item.FileNames[1]);
                }
                // Recurses into folders and nested items, so files in subfolders are listed too.
                if (item.ProjectItems != null)
                {
                    GetStudioProjFileList(item.ProjectItems, ref fileList);
                }
            }
        }

        /// <summary>
        /// The active project's folder, else the user's documents folder.
        /// </summary>
        public static string GetInitialDir(ref bool projectActive)
        {
            bool IsCodeVisionProject = false;
            var proj = GetActiveProject(ref IsCodeVisionProject);

            projectActive = proj != null;
            if (projectActive)
                return Path.GetDirectoryName(proj.FullName);
            return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        }

        /// <summary>
        /// The path as the CodeVisionAVR library takes it: in the system code page, zero-terminated, in a buffer
        /// of at least MAX_PATH + 1 bytes, which the library may write a path back into.
        /// </summary>
        public static byte[] GetPathBuffer(string path)
        {
            // Characters the system code page lacks do not survive this conversion.
            var bytes = Encoding.Default.GetBytes(path);
            // 261 is MAX_PATH plus the terminator. The array starts zero-filled, so the byte after
            // the copy ends the string; a 300-byte path gets a 301-byte buffer.
            var buffer = new byte[Math.Max(261, bytes.Length + 1)];
            Buffer.BlockCopy(bytes, 0, buffer, 0, bytes.Length);
            return buffer;
        }

        /// <summary>
        /// Opens CodeVisionAVR's configuration of the active project; when it changed, the project takes the files of its .prj.
        /// </summary>
        public static void ConfigureCVProject()
        {
            bool IsCodeVisionProject = false;
            var proj = GetActiveProject(ref IsCodeVisionProject);

            if ((proj == null) || !IsCodeVisionProject)
                return;

            var path = Path.ChangeExtension(proj.FullName, ".prj");

            // A nonzero result means the configuration changed, and only then is the Studio
            // project synced from the .prj.
            if (CVMenusPackageBase.ConfigureProject(GetPathBuffer(path), GetCurrentBuildConfigurationInt()) != 0)
            {
                // The constructor sets CVAVRConfig.PrjPath and PrjDir, which UpdateStudioProject
                // reads.
                new PrjFileUpdater(path).UpdateStudioProject(proj, PrjFileUpdater.UPDATE.ALL);
            }
        }
    }
}
