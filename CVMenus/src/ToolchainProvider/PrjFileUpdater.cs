namespace ToolchainProvider
{
    using CVUtils;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Writes the file list and the output folders of a CodeVisionAVR project (.prj), and makes the
    /// Atmel Studio project hold the files of that list.
    /// </summary>
    public class PrjFileUpdater
    {
        public enum UPDATE { ALL }

        // The path may be quoted, and relative to the current folder
        public PrjFileUpdater(string prjPath)
        {
            // Whitespace is trimmed before the quotes, so  "a.prj"  becomes a.prj. This sets
            // static state that every CVAVRConfig reader shares.
            CVAVRConfig.PrjPath = Path.GetFullPath(prjPath.Trim().Trim('"'));
            CVAVRConfig.PrjDir = Path.GetDirectoryName(CVAVRConfig.PrjPath);
        }

        private static void Write(string section, string key, string value)
        {
            CVAVRConfig.WritePrivateProfileString(section, key, value, CVAVRConfig.PrjPath);
        }

        public void SetFileList(List<string> files)
        {
            // Entries are F1 to Fn. Older entries beyond the new count stay in the file but are
            // not read back, because readers stop at the count.
            Write("Files", "Files", files.Count.ToString());
            for (int i = 0; i < files.Count; i++)
            {
                Write("Files", "F" + (i + 1).ToString(), files[i]);
            }
        }

        public void SetOutputDirectories()
        {
            Write("Output", "DebugListDir", "Debug/List");
            Write("Output", "DebugBinDir", "Debug/Exe");
            Write("Output", "ReleaseListDir", "Release/List");
            Write("Output", "ReleaseBinDir", "Release/Exe");
        }

        private static void RemoveFiles(EnvDTE.ProjectItems items, List<string> prjFiles)
        {
            // A snapshot is taken because Remove changes the collection being iterated.
            foreach (EnvDTE.ProjectItem item in items.Cast<EnvDTE.ProjectItem>().ToList())
            {
                // prjFiles holds full paths and is compared case-insensitively, the same way as
                // when adding.
                if ((item.Kind == EnvDTE.Constants.vsProjectItemKindPhysicalFile)
                    && !prjFiles.Contains(item.FileNames[1], StringComparer.OrdinalIgnoreCase))
                {
                    item.Remove();
                }
                else if (item.ProjectItems != null)
                {
                    RemoveFiles(item.ProjectItems, prjFiles);
                }
            }
        }

        /// <summary>
        /// Adds to the Atmel Studio project the files of the .prj's list that it lacks, and removes those that the list lacks.
        /// </summary>
        public void UpdateStudioProject(EnvDTE.Project proj, UPDATE what)
        {
            var prjFiles = new List<string>();
            int count;
            // A missing or non-numeric count leaves count at 0; prjFiles is then empty and
            // RemoveFiles takes every physical file out of the project.
            int.TryParse(CVAVRConfig.ReadPrj("Files", "Files", "0"), out count);
            for (int i = 1; i <= count; i++)
            {
                string file = CVAVRConfig.ReadPrj("Files", "F" + i.ToString(), "");
                if (!String.IsNullOrEmpty(file))
                {
                    prjFiles.Add(Path.GetFullPath(Path.Combine(CVAVRConfig.PrjDir, file.Replace('\\', Path.DirectorySeparatorChar))));
                }
            }

            var studioFiles = new List<string>();
            ProjectUtils.GetStudioProjFileList(proj.ProjectItems, ref studioFiles);

            foreach (string file in prjFiles)
            {
                if (!studioFiles.Contains(file, StringComparer.OrdinalIgnoreCase))
                {
                    proj.ProjectItems.AddFromFile(file);
                }
            }

            // Removal runs after adding, and the files just added are in prjFiles, so they stay.
            RemoveFiles(proj.ProjectItems, prjFiles);
        }
    }
}
