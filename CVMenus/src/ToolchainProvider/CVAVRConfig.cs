namespace ToolchainProvider
{
    using CVUtils;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// The CodeVisionAVR compiler's paths and version, and the settings of the CodeVisionAVR
    /// project (.prj) in use: its path (set by PrjFileUpdater) and, after GetCVPrjConfig, the
    /// output folders and startup/vectors options of the configuration read.
    /// </summary>
    public static class CVAVRConfig
    {
        [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
        [DllImport("kernel32")]
        internal static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
        [DllImport("kernel32")]
        internal static extern uint GetPrivateProfileString(string section, string key, string lpDefault, StringBuilder lpReturnedString, uint nSize, string filePath);

        private static readonly string[] ConfigurationNames = { "Debug", "Release" };

        public static readonly Version CVAVRVersion = new Version(3, 0);

        public static string CVAVRExePath
        {
            get { return ProjectUtils.CVToolsDir + "cvavr.exe"; }
        }

        // Absolute path and folder of the CodeVisionAVR project
        public static string PrjPath;
        public static string PrjDir;

        // Absolute output folders of the configuration last read
        public static string List;
        public static string Bin;

        public static bool UseExternalStartupASM;
        public static bool UseVectorsASM;

        public static bool ClearOutputFiles;
        public static bool ClearDependencyFiles;

        internal static string ReadPrj(string section, string key, string defaultValue)
        {
            // Values longer than the 260-character buffer come back truncated.
            StringBuilder value = new StringBuilder(260); // MAX_PATH
            // Reads CVAVRConfig.PrjPath, so a PrjFileUpdater must have set it first.
            GetPrivateProfileString(section, key, defaultValue, value, 260, PrjPath);
            return value.ToString();
        }

        /// <summary>
        /// Reads the output folders and the startup/vectors options of a configuration (0 Debug, 1 Release).
        /// </summary>
        public static void GetCVPrjConfig(int configuration)
        {
            // configuration must be 0 or 1; any other value throws IndexOutOfRangeException.
            string name = ConfigurationNames[configuration];

            // Relative folders resolve against PrjDir, while an absolute value in the .prj
            // replaces it. With PrjDir C:\p and the default, Debug gives C:\p\Debug\List.
            List = Path.GetFullPath(Path.Combine(PrjDir, ReadPrj("Output", name + "ListDir", name + "/List")));
            Bin = Path.GetFullPath(Path.Combine(PrjDir, ReadPrj("Output", name + "BinDir", name + "/Exe")));
            // Only the exact value "1" turns an option on.
            UseExternalStartupASM = ReadPrj("Compiler", "UseExternalStartup", "0") == "1";
            UseVectorsASM = ReadPrj("Compiler", "UseVectorsASM", "0") == "1";
        }

        // No dependencies are listed while a project is being added to the solution
        public static void DisableAddDependencies()
        {
            // While set, GetExternalDependencyFiles returns an empty list until
            // AllowAddDependencies is called.
            ClearDependencyFiles = true;
        }

        public static void AllowAddDependencies()
        {
            ClearDependencyFiles = false;
        }
    }
}
