/*
 * An MSBuild tool task runs the toolchain's compiler and builds its command line from the
 * project's toolchain settings, with flags chosen by the Clean, Rebuild and Compile properties.
 * GetCommandLine reads options through the lazily filled ToolChain property, and that property is
 * the only place _toolchain is set, which GenerateFullPathToTool and ToolName then read directly.
 * For rebuilds and plain builds it also adds configuration and programmer flags and writes the
 * programmer choice into the project's INI-style file. Each output line that begins with a known
 * error or warning marker is rewritten to put the file location first before the base class logs
 * it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using EnvDTE;

using Atmel.Studio.Services;
using Atmel.Studio.Extensibility.Toolchain;
using ToolchainProvider;
using System.Windows.Forms;
using CVUtils;

namespace CVBuildTargets
{
    /// <summary>
    /// Programmer settings gathered by GetToolInfo, which sets every field to an empty string
    /// before filling any, so the Contains and Equals checks in SetProgrammerOptions start from
    /// non-null values.
    /// </summary>
    class ToolInfo
    {
        // Tool and connection info
        public string ProgrammerName { get; set; }
        public string ProgrammerInterface { get; set; }
        public string ISPClock { get; set; }
        public string COMPort { get; set; }
    }

    //-------------------------------------------------------------------------------------------------
    public sealed class CVToolTask : ToolTask
    {
        /// <summary>
        /// Writes one key into the AfterMake section of the file at CVAVRConfig.PrjPath, recording
        /// the chosen programmer alongside the command-line flags.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        /// <summary>
        /// Returns the number of characters copied into the buffer; with a default of "0", a
        /// missing key still returns 1 and yields "0".
        /// </summary>
        [DllImport("kernel32")]
        private static extern uint GetPrivateProfileString(string section, string key, string lpDefault, StringBuilder lpReturnedString, uint nSize, string filePath);

        # region Message markers and separators
        /// <summary>
        /// Checked with StartsWith in LogEventsFromTextOutput; the marker length is where
        /// ReformatMessage begins searching for the location.
        /// </summary>
        const string ErrorMarker         = "Error: ";
        const string LinkerErrorMarker   = "Linker error: ";
        const string LibraryErrorMarker  = "Library error: ";
        const string PackedLibraryErrorMarker = "Packed library error: ";

        const string WarningMarker       = "Warning: ";
        const string LinkerWarningMarker = "Linker warning: ";

        // All supported file path endings
        const string endFilePathSeparator1 = "):";
        /// <summary>
        /// Used only when no "):" appears anywhere after the marker; what follows it runs up to the
        /// next ": ".
        /// </summary>
        const string endFilePathSeparator2 = "), #included from: ";
        const string endFilePathSeparator3 = ": ";        
        #endregion

        /// <summary>
        /// Cached toolchain; stays null until the ToolChain getter runs.
        /// </summary>
        ICCompilerToolchain _toolchain = null;
        #region Task properties
        /// <summary>
        /// Device and ToolchainSettings are passed to CreateProjectToolchainOptions, and
        /// ToolchainName and ToolchainFlavour choose the toolchain.
        /// </summary>
        public string Device { get; set; }
        public string Configuration { get; set; }
        public string ToolchainSettings { get; set; }
        public string ToolchainName { get; set; }
        public string ToolchainFlavour { get; set; }
        public string AvrToolName { get; set; }
        /// <summary>
        /// Checked in the order Clean, Rebuild, Compile; the first one set decides the mode, and
        /// none set means a normal build.
        /// </summary>
        public bool Clean { get; set; }
        public bool Rebuild { get; set; }
        public bool Compile { get; set; }
		public string SelectedFiles { get; set; }
        /// <summary>
        /// Each item's ItemSpec becomes an entry in the project file list; a null list leaves that
        /// list as it is.
        /// </summary>
        public ITaskItem[] ContentList { get; set; }
        #endregion

        public CVToolTask()
        {
        }

        //-------------------------------------------------------------------------------------------------
        ICCompilerToolchain ToolChain
        {
            get
            {              

                // Fetched once per task instance and then reused.
                if (_toolchain == null)
                    _toolchain = Atmel.Studio.Services.ATServiceProvider.ToolchainService.GetCCompilerToolchain(this.ToolchainName, this.ToolchainFlavour);
                return _toolchain;
            }
        }

        //-------------------------------------------------------------------------------------------------
        protected sealed override string GenerateFullPathToTool()
        {
            // Reads the field, not the ToolChain property, so ToolChain must already have been
            // read, as GetCommandLine does.
            return _toolchain.Compiler.FullPath;
        }

        //-------------------------------------------------------------------------------------------------
        protected sealed override string GenerateCommandLineCommands()
        {
            return GetCommandLine();
        }

        //-------------------------------------------------------------------------------------------------        
        protected override string ToolName
        {
            get
            {
                // For a compiler at C:\tools\tool.exe the name is "tool".
                return Path.GetFileNameWithoutExtension(GenerateFullPathToTool());
            }
        }

        //-------------------------------------------------------------------------------------------------
        private void SetActiveBuildConfigurationCmd(ref string commandLine)
        {
            bool isCodeVisionProject = false;
            // Sets isCodeVisionProject through the ref argument; the returned project is used only
            // when that flag is true.
            Project activeProject = ProjectUtils.GetActiveProject(ref isCodeVisionProject);

            if (isCodeVisionProject)
            {
                string strConfig = activeProject.ConfigurationManager.ActiveConfiguration.ConfigurationName;
                // Only "Debug" and "Release" (ignoring case) add a flag; any other configuration
                // name leaves the command line unchanged.
                if (strConfig.Equals("Debug", StringComparison.OrdinalIgnoreCase))
                {
                    commandLine += " -dbg";
                }
                else if (strConfig.Equals("Release", StringComparison.OrdinalIgnoreCase))
                {
                    commandLine += " -rel";
                }
            }
        }

        //-------------------------------------------------------------------------------------------------
        private void SetProgrammerOptions(ref string commandLine)
        {
            const uint bufferSize = 260;
            StringBuilder inBuffer = new StringBuilder((int)bufferSize);
            // Programmer flags are added only when AfterMake/ProgrammChip reads exactly "1"; a
            // missing key gives "0" and skips all of this.
            if (GetPrivateProfileString("AfterMake", "ProgrammChip", "0", inBuffer, bufferSize, CVAVRConfig.PrjPath) != 0 &&
                string.Equals(inBuffer.ToString(), "1"))
            {
                ToolInfo ti = GetToolInfo();

                // Names are matched by substring in this order, so the first listed name found
                // decides the type; only STK500 also passes and stores the COM port.
                if (ti.ProgrammerName.Contains("stk500"))
                {
                    commandLine += " -p STK500 -com " + ti.COMPort;
                    // 0: programmer not used, 1: STK500, 2: STK600, 3: ISPMK2, 4: AVRDRAGON, 5: JTAGICEMKII, 6: JTAGICE3
                    WritePrivateProfileString("AfterMake", "ProgrammerType", "1", CVAVRConfig.PrjPath);
                    WritePrivateProfileString("AfterMake", "ComPort", ti.COMPort, CVAVRConfig.PrjPath);
                }
                else if (ti.ProgrammerName.Contains("stk600"))
                {
                    commandLine += " -p STK600";
                    WritePrivateProfileString("AfterMake", "ProgrammerType", "2", CVAVRConfig.PrjPath);
                }
                else if (ti.ProgrammerName.Contains("ispmk2"))
                {
                    commandLine += " -p AVRISP2";
                    WritePrivateProfileString("AfterMake", "ProgrammerType", "3", CVAVRConfig.PrjPath);
                }
                else if (ti.ProgrammerName.Contains("avrdragon"))
                {
                    commandLine += " -p AVRDRAGON";
                    WritePrivateProfileString("AfterMake", "ProgrammerType", "4", CVAVRConfig.PrjPath);
                }
                else if (ti.ProgrammerName.Contains("jtagicemkii"))
                {
                    commandLine += " -p JTAGICE2";
                    WritePrivateProfileString("AfterMake", "ProgrammerType", "5", CVAVRConfig.PrjPath);
                }
                else if (ti.ProgrammerName.Contains("jtagice3"))
                {
                    commandLine += " -p JTAGICE3";
                    WritePrivateProfileString("AfterMake", "ProgrammerType", "6", CVAVRConfig.PrjPath);
                }
                else
                {
                    // An unrecognized or empty programmer name returns before any interface flags,
                    // leaving the command line and the file untouched.
                    return;
                }
                
                // ISP and PDI share one flag and one stored mode (0); an empty clock becomes
                // 125000. JTAG stores mode 1, and any other interface adds no -pi flag.
                if (string.Equals(ti.ProgrammerInterface, "ISP", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(ti.ProgrammerInterface, "PDI", StringComparison.OrdinalIgnoreCase))
                {
                    string isp_clock = string.IsNullOrEmpty(ti.ISPClock) ? "125000" : ti.ISPClock;
                    commandLine += " -pi ISP_PDI -sck " + isp_clock;
                    WritePrivateProfileString("AfterMake", "JTAGProgMode", "0", CVAVRConfig.PrjPath);
                    WritePrivateProfileString("AfterMake", "SCKFrequency", isp_clock, CVAVRConfig.PrjPath);
                }
                else if (string.Equals(ti.ProgrammerInterface, "JTAG", StringComparison.OrdinalIgnoreCase))
                {
                    commandLine += " -pi JTAG";
                    WritePrivateProfileString("AfterMake", "JTAGProgMode", "1", CVAVRConfig.PrjPath);
                }
            }
        }

        //-------------------------------------------------------------------------------------------------
        private bool GetOutputDirectories()
        {
            // Loads project configuration 0 for Debug or 1 for Release; callers ignore the
            // returned flag, which is false for other configurations or non-matching projects.
            bool isCodeVisionProject = false;
            Project activeProject = ProjectUtils.GetActiveProject(ref isCodeVisionProject);

            if (isCodeVisionProject)
            {
                string strConfig = activeProject.ConfigurationManager.ActiveConfiguration.ConfigurationName;
                if (strConfig.Equals("Debug", StringComparison.OrdinalIgnoreCase))
                {
                    CVAVRConfig.GetCVPrjConfig(0);
                    return true;
                }
                else if (strConfig.Equals("Release", StringComparison.OrdinalIgnoreCase))
                {
                    CVAVRConfig.GetCVPrjConfig(1);
                    return true;
                }
            }
            return false;
        }

        //-------------------------------------------------------------------------------------------------
        private string GetCommandLine()
        {
            ProjectToolchainOptions projOptions = ToolChain.CreateProjectToolchainOptions(this.ToolchainSettings, this.Device);

            string miscellaneousSettings = projOptions.CCompiler.MiscellaneousSettings;

            // Empty miscellaneous settings count as a non-matching project: a message box is shown
            // and an empty command line is returned.
            if (string.IsNullOrEmpty(miscellaneousSettings))
            {
                System.Windows.Forms.MessageBox.Show("Not a CodeVisionAVR project.", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);

                return "";
            }

            // The file list and output directories are pushed into the project file before the
            // command line is read and before any mode flags are added.
            PrjFileUpdater prjProcessor = new PrjFileUpdater(miscellaneousSettings);

            if (ContentList != null)
            {
                prjProcessor.SetFileList(ContentList.Select((item) => { return item.ItemSpec; }).ToList());
            }

            prjProcessor.SetOutputDirectories();

            String commandLine = projOptions.CCompiler.CommandLine;

            // Rebuild uses -ba where a normal build uses -b; both add -rw and then the
            // configuration flag, the programmer flags and the output-directory load.
            if (Clean)
            {
                commandLine += " -cl";
            }
            else if (Rebuild)
            {
                commandLine += " -ba -rw";
                SetActiveBuildConfigurationCmd(ref commandLine);
                SetProgrammerOptions(ref commandLine);
                GetOutputDirectories();
            }
            else if (Compile)
            {
                // SelectedFiles is appended as given; if it is null the command ends with "-s ".
                commandLine += " -s " + SelectedFiles;
            }
            else
            {
                commandLine += " -b -rw";
                SetActiveBuildConfigurationCmd(ref commandLine);
                SetProgrammerOptions(ref commandLine);
                GetOutputDirectories();
            }

            return commandLine;
        }

        //-------------------------------------------------------------------------------------------------
        string ReformatMessage(string singleLine, string errorMarker, bool noFilePath = false)
        {
            string filePath = "";
            int markerLength = errorMarker.Length;

            // Example: "Error: C:\p\main.c(12): undefined symbol" has ")" at 21, so locationEnd
            // becomes 24, the start of the message text.
            int locationEnd = singleLine.IndexOf(endFilePathSeparator1, markerLength);
            if (locationEnd > 0)
            {
                locationEnd += endFilePathSeparator1.Length + 1;
            }
            else
            {
                // For a line such as "Error: a.h(3), #included from: main.c, 10: bad", ")" is at
                // 12 and includeEnd at 41; the text from 13 to 40 is cut out, leaving "Error:
                // a.h(3): bad", and locationEnd becomes 15.
                locationEnd = singleLine.IndexOf(endFilePathSeparator2, markerLength);
                if (locationEnd > 0)
                {
                    int includeEnd = singleLine.IndexOf(endFilePathSeparator3, locationEnd + endFilePathSeparator2.Length);
                    // An empty return value is passed on and logged as an empty line.
                    if (includeEnd < 0) // incomplete include info, was formatted before
                    {
                        return "";
                    }

                    filePath = singleLine.Substring(locationEnd + 1, includeEnd - locationEnd - 1);
                    singleLine = singleLine.Replace(filePath, "");
                    // Each ", " becomes " (" and one ")" is added at the end; the result is
                    // appended after the message.
                    filePath = filePath.Replace(", ", " (") + ")";
                    locationEnd = locationEnd + endFilePathSeparator1.Length + 1;
                }
            }

            int locationLength = 0;
            int lastIndex = singleLine.Length - 1;

            // A caller's request for no path is dropped when a location was found, so that
            // location is still moved to the front.
            if (noFilePath && (locationEnd > 0))
            {
                noFilePath = false;
            }

            int textStart;

            if (noFilePath)
            {
                textStart = markerLength;
            }
            else
            {              
                // With no separator found, locationEnd is -1, this length is negative, and the
                // whole line is used with no location prefix.
                locationLength = locationEnd - markerLength;
                if (locationLength >= 0)
                {
                    // Always skip file path in 3-part
                    textStart = locationEnd;
                }
                else
                {
                    textStart = 0;
                    noFilePath = true;
                }
            }
                
            // For "Error: f(1):" locationEnd is 13 and lastIndex is 11, so textLength is -1 and an
            // empty string is returned.
            int textLength = lastIndex - textStart + 1;
            if (textLength < 0)
            {
                return "";
            }

            String message = errorMarker + singleLine.Substring(textStart, textLength);
            if (noFilePath)
            {
                return message;
            }
            else
            {
                // In the first example, location "C:\p\main.c(12): " (17 characters from 7) comes
                // before "Error: undefined symbol", giving the file(line): form that the base
                // class's canonical message parsing reads.
                return singleLine.Substring(markerLength, locationLength) + message + filePath;
            }
        }

        //-------------------------------------------------------------------------------------------------
        protected override void LogEventsFromTextOutput(String singleLine, MessageImportance messageImportance)
        {
            // Lines without a marker pass through unchanged. Only linker errors ask for no path;
            // with no location they come back as the original line.
            if (singleLine.StartsWith(ErrorMarker))
            {
                singleLine = ReformatMessage(singleLine, ErrorMarker);
            }
            else if (singleLine.StartsWith(LinkerErrorMarker))
            {
                singleLine = ReformatMessage(singleLine, LinkerErrorMarker, true);
            }
            else if (singleLine.StartsWith(LibraryErrorMarker))
            {
                singleLine = ReformatMessage(singleLine, LibraryErrorMarker);
            }
            else if (singleLine.StartsWith(PackedLibraryErrorMarker))
            {
                singleLine = ReformatMessage(singleLine, PackedLibraryErrorMarker);
            }
            else if (singleLine.StartsWith(WarningMarker))
            {
                singleLine = ReformatMessage(singleLine, WarningMarker);
            }
            else if (singleLine.StartsWith(LinkerWarningMarker))
            {
                singleLine = ReformatMessage(singleLine, LinkerWarningMarker);
            }

            base.LogEventsFromTextOutput(singleLine, messageImportance);
        }

        private ToolInfo GetToolInfo()
        {
            ToolInfo info = new ToolInfo();

            info.ProgrammerInterface = string.Empty;
            info.ProgrammerName = string.Empty;
            info.COMPort = string.Empty;
            info.ISPClock = string.Empty;

            // With no tool name every field stays empty, so SetProgrammerOptions matches no
            // programmer and returns.
            if (string.IsNullOrEmpty(AvrToolName))
                return info;

            info.ProgrammerName = AvrToolName;

            bool isCodeVisionProject = false;
            Project activeProject = ProjectUtils.GetActiveProject(ref isCodeVisionProject);

            if (null == activeProject || false == isCodeVisionProject)
            {
                System.Windows.Forms.MessageBox.Show("Not a CodeVisionAVR project.", "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);

                return info;
            }

            // Properties are read late-bound; the first ToolInstanceInfo whose tool type equals
            // AvrToolName exactly is used, and the loop ends there even if its options dictionary
            // is missing.
            foreach (EnvDTE.Property prop in activeProject.Properties)
            {
                if (prop.Name == "ToolInstanceInfo" && prop.Value != null)
                {
                    dynamic value = prop.Value;

                    string toolType = value.getToolType();
                    if (toolType == info.ProgrammerName)
                    {
                        var toolOptions = value.GetToolOptions() as Dictionary<string, object>;
                        if (toolOptions == null)
                            break;

                        object val;
                        if (toolOptions.TryGetValue("InterfaceName", out val))
                        {
                            info.ProgrammerInterface = val as string;
                        }

                        if (toolOptions.TryGetValue("ComPort", out val))
                        {
                            info.COMPort = val as string;
                        }

                        object prop_val;
                        object isp_val;
                        // The ISP clock sits in a nested InterfaceProperties dictionary, not among
                        // the top-level options.
                        if (toolOptions.TryGetValue("InterfaceProperties", out prop_val))
                        {
                            if ((prop_val as Dictionary<string, object>).TryGetValue("IspClock", out isp_val))
                            {
                                info.ISPClock = isp_val as string;
                            }
                        }

                        break;
                    }
                }
            }

            return info;
        }
    }//class CVToolTask
}//namespace CVBuildTargets
