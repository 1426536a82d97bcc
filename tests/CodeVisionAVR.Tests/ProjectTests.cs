/*
 * Tests of the project helpers. PrjFileUpdater writes the .prj INI file, CVAVRConfig reads its
 * settings back for a configuration number, and ProjectUtils reports the active project, its build
 * configuration, its file list and a starting folder. Each test works in its own temp folder from
 * StudioTest, with projects made through the Studio object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CVUtils;
using ToolchainProvider;
using Xunit;

namespace CodeVisionAVR.Tests
{
    public class ProjectTests : StudioTest
    {
        [Fact]
        public void PrjFileListAndOutputFoldersAreReadBackPerConfiguration()
        {
            // The updater gets a quoted name with a leading space. The PrjPath check shows the
            // quotes and space are stripped and the name is resolved against the current
            // directory, set here to the test folder.
            Directory.SetCurrentDirectory(Folder);
            var prj = new PrjFileUpdater(" \"p.prj\"");
            prj.SetFileList(new List<string> { "main.c", "src\\led.c" });
            prj.SetOutputDirectories();
            // Adds a Compiler section, so UseVectorsASM reads as true and UseExternalStartupASM,
            // which is absent, reads as false.
            File.AppendAllText(PathOf("p.prj"), "[Compiler]\nUseVectorsASM=1\n");

            Assert.Equal(PathOf("p.prj"), CVAVRConfig.PrjPath);
            // The second listed file is stored under F2, so file keys are numbered from 1.
            Assert.Equal("src\\led.c", Ini(PathOf("p.prj"), "Files", "F2"));
            // Configuration 0 gives the Debug List and Exe folders, and configuration 1 gives the
            // Release ones.
            CVAVRConfig.GetCVPrjConfig(0);
            Assert.Equal(new[] { PathOf("Debug/List"), PathOf("Debug/Exe") }, new[] { CVAVRConfig.List, CVAVRConfig.Bin });
            Assert.True(CVAVRConfig.UseVectorsASM);
            Assert.False(CVAVRConfig.UseExternalStartupASM);
            CVAVRConfig.GetCVPrjConfig(1);
            Assert.Equal(new[] { PathOf("Release/List"), PathOf("Release/Exe") }, new[] { CVAVRConfig.List, CVAVRConfig.Bin });
        }

        [Theory]
        [InlineData(0)]
        [InlineData(250)]
        public void ConfigureProjectGivesTheStudioProjectTheFilesOfThePrj(int folderLength)
        {
            // A folder name of 250 characters pushes the full paths past the classic 260-character
            // Windows path limit, while 0 keeps them short.
            string folder = PathOf(new string('l', folderLength));
            Studio.Create(Path.Combine(folder, "p.cproj"), "ATmega328P", new[] { "main.c", "old.c" });
            new PrjFileUpdater(Path.Combine(folder, "p.prj")).SetFileList(new List<string> { "main.c", "new.c" });

            // Configuring makes the Studio project match the .prj: old.c is dropped and new.c is
            // added.
            Studio.Menu("ProjectConfigureBtn1");

            Assert.Equal(new[] { "main.c", "new.c" }, new AtmelStudio.StudioProject(Path.Combine(folder, "p.cproj")).GetFiles());
        }

        [Fact]
        public void ActiveProjectIsToldCodeVisionOrNot()
        {
            bool isCodeVision = true;
            // With no project open, the result is null and the flag is set to false, even though
            // it started as true.
            Assert.Null(ProjectUtils.GetActiveProject(ref isCodeVision));
            Assert.False(isCodeVision);

            Create("main.c");
            Assert.Equal(PathOf("p.cproj"), ProjectUtils.GetActiveProject(ref isCodeVision).FullName);
            Assert.True(isCodeVision);

            OpenOther("com.Atmel.AVRGCC8.C");
            Assert.Equal(PathOf("other.cproj"), ProjectUtils.GetActiveProject(ref isCodeVision).FullName);
            Assert.False(isCodeVision);
        }

        [Theory]
        [InlineData("Debug", 0)]
        [InlineData("Release", 1)]
        public void ConfigurationIsGivenAsZeroOrOne(string configuration, int number)
        {
            // Create returns the active project, and its Configuration property chooses the
            // current build configuration.
            Create("main.c").SetProperty("Configuration", configuration);
            Assert.Equal(configuration, ProjectUtils.GetCurrentBuildConfiguration());
            // Debug maps to 0 and Release to 1, the numbers GetCVPrjConfig takes.
            Assert.Equal(number, ProjectUtils.GetCurrentBuildConfigurationInt());
        }

        [Fact]
        public void ProjectFileListTakesTheFilesOfSubfolders()
        {
            Directory.CreateDirectory(PathOf("src/drv"));
            Write("src/a.c", "");
            Write("src/drv/b.c", "");
            var project = Create("main.c");
            project.AddFile(PathOf("src/a.c"));
            project.AddFile(PathOf("src/drv/b.c"));
            bool isCodeVision = false;

            var files = new List<string>();
            // Files in nested subfolders are collected into the list passed by ref, as full paths
            // in project order.
            ProjectUtils.GetStudioProjFileList(ProjectUtils.GetActiveProject(ref isCodeVision).ProjectItems, ref files);

            Assert.Equal(new[] { PathOf("main.c"), PathOf("src/a.c"), PathOf("src/drv/b.c") }, files);
        }

        [Fact]
        public void InitialFolderIsTheProjectsElseTheDocuments()
        {
            bool projectActive = true;
            // Without a project, the folder is My Documents and projectActive becomes false.
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ProjectUtils.GetInitialDir(ref projectActive));
            Assert.False(projectActive);

            Create("main.c");
            // With a project, the folder is the project's folder and the flag turns true.
            Assert.Equal(Folder, ProjectUtils.GetInitialDir(ref projectActive));
            Assert.True(projectActive);
        }
    }
}
