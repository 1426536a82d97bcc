/*
 * Base class of these tests. Each instance makes a fresh temp folder and a Studio object and saves
 * the user's FunctionCallTreeVisible registry value. It offers helpers to build paths, write
 * files, create or open projects and read INI keys. Dispose closes the solution, restores or
 * deletes the registry value, disposes the tool window forms and deletes the folder. Parallel runs
 * are disabled because tests share that registry value and the process's current directory.
 */
using System;
using System.IO;
using AtmelStudio;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CodeVisionAVR.Tests
{
    // Each test: a new folder, and the stand-in Atmel Studio with the extension loaded
    public abstract class StudioTest : IDisposable
    {
        /// <summary>
        /// Toolchain name of CodeVisionAVR projects, compared with ToolchainName.
        /// </summary>
        protected const string CodeVision = "com.JalvaTor.CodeVisionAVR.C";
        /// <summary>
        /// Key under HKCU that holds FunctionCallTreeVisible.
        /// </summary>
        protected const string Settings = @"Software\HP CytaNex\AtmelStudioExtension\CodeVisionAVR\General";
        /// <summary>
        /// A GUID in N format gives every test a folder of its own.
        /// </summary>
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "cvavr-tests-" + Guid.NewGuid().ToString("N"));
        protected readonly Studio Studio = new Studio();

        // The user's "show the Function Call Tree on opening", put back as it was after the test
        private readonly object visibleOnOpening;

        protected StudioTest()
        {
            Directory.CreateDirectory(Folder);
            // CreateSubKey opens or creates the key. A missing value is read as null, which tells
            // Dispose to delete the value again.
            using (var key = Registry.CurrentUser.CreateSubKey(Settings))
                visibleOnOpening = key.GetValue("FunctionCallTreeVisible");
        }

        protected string PathOf(string name)
        {
            return Path.Combine(Folder, name);
        }

        protected void Write(string name, string text)
        {
            File.WriteAllText(PathOf(name), text);
        }

        // A CodeVisionAVR project p.cproj made by Atmel Studio's New Project
        protected StudioProject Create(params string[] files)
        {
            Studio.Create(PathOf("p.cproj"), "ATmega328P", files);
            return Studio.ActiveProject;
        }

        // A project of another toolchain, opened
        protected StudioProject OpenOther(string toolchain)
        {
            // A minimal MSBuild project that sets only ToolchainName and Language.
            Write("other.cproj", "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><PropertyGroup><ToolchainName>"
                + toolchain + "</ToolchainName><Language>C</Language></PropertyGroup></Project>");
            Studio.Open(PathOf("other.cproj"));
            return Studio.ActiveProject;
        }

        /// <summary>
        /// Small INI reader. It tracks the last section header and returns the text after "key="
        /// inside the wanted section, or null if there is none. Lines are not trimmed. For example,
        /// a [Files] section with the line F2=src\led.c gives src\led.c for (Files, F2).
        /// </summary>
        protected static string Ini(string file, string section, string key)
        {
            string current = null;
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.StartsWith("["))
                    current = line.Trim('[', ']');
                else if (current == section && line.StartsWith(key + "="))
                    return line.Substring(key.Length + 1);
            }
            return null;
        }

        public void Dispose()
        {
            // Closing the solution makes the extension write its visibility value, as the tree
            // test shows, so the restore below must come after it.
            Studio.CloseSolution();
            using (var key = Registry.CurrentUser.CreateSubKey(Settings))
            {
                if (visibleOnOpening == null)
                    key.DeleteValue("FunctionCallTreeVisible", false);
                else
                    key.SetValue("FunctionCallTreeVisible", visibleOnOpening);
            }
            // Tool windows stay alive after the solution closes, so their forms are disposed here.
            foreach (var form in Studio.ToolWindows.Values)
                form.Dispose();
            // Moves the current directory out of the folder, which a test may have entered, so
            // that the folder can be deleted.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(Folder, true);
        }
    }
}
