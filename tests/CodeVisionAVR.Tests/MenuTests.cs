/*
 * Checks the package's command wiring. A subclass overrides every execute handler to record its
 * own name, each command ID is invoked through the menu command service, and the recorded name
 * must match the ID's field name. Further tests check which commands are visible when a
 * CodeVisionAVR project, a project of another toolchain or no project is open. One test checks
 * that the Code Wizard add-project command puts the new project into the solution.
 */
using System;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using CVMenus;
using Xunit;

namespace CodeVisionAVR.Tests
{
    public class MenuTests : StudioTest
    {
        // The package with handlers that only tell that they were reached
        private class RecordingPackage : CVMenusPackageBase
        {
            /// <summary>
            /// Name of the last handler run, without its ExecuteHandler suffix. It is reset to null
            /// before each invocation, so a command that reaches no handler leaves null.
            /// </summary>
            public string Reached;

            /// <summary>
            /// CallerMemberName supplies the overriding method's name. For example,
            /// ToolsCWBtn1ExecuteHandler is recorded as ToolsCWBtn1.
            /// </summary>
            private void Reach([CallerMemberName] string handler = null)
            {
                Reached = handler.Replace("ExecuteHandler", "");
            }

            protected override void NewProjectCVBtn1ExecuteHandler(object sender, EventArgs e) { Reach(); }
            protected override void NewProjectCWBtn1ExecuteHandler(object sender, EventArgs e) { Reach(); }
            protected override void AddProjectCVBtn1ExecuteHandler(object sender, EventArgs e) { Reach(); }
            protected override void AddProjectCWBtn1ExecuteHandler(object sender, EventArgs e) { Reach(); }
            protected override void ImportCVProjectBtn1ExecuteHandler(object sender, EventArgs e) { Reach(); }
            protected override void ToolsCWBtn1ExecuteHandler(object sender, EventArgs e) { Reach(); }
            protected override void ToolsUploadArduinoBtn1ExecuteHandler(object sender, EventArgs e) { Reach(); }
            protected override void ToolsUploadBootloaderBtn1ExecuteHandler(object sender, EventArgs e) { Reach(); }
            protected override void ToolsLCDVisionBtn1ExecuteHandler(object sender, EventArgs e) { Reach(); }
            protected override void ToolsCVTerminalBtn1ExecuteHandler(object sender, EventArgs e) { Reach(); }
            protected override void DisplayBuildInfoBtn1ExecuteHandler(object sender, EventArgs e) { Reach(); }
            protected override void DisplayFunctionCallTreeBtn1ExecuteHandler(object sender, EventArgs e) { Reach(); }
            protected override void ProjectConfigureBtn1ExecuteHandler(object sender, EventArgs e) { Reach(); }
            protected override void CVAVRHelpBtn1ExecuteHandler(object sender, EventArgs e) { Reach(); }
            protected override void AboutCVAVRBtn1ExecuteHandler(object sender, EventArgs e) { Reach(); }
            protected override void CVAVRWebBtn1ExecuteHandler(object sender, EventArgs e) { Reach(); }
            protected override void LicenseTransferBtn1ExecuteHandler(object sender, EventArgs e) { Reach(); }
            protected override void LicenseUpgradeBtn1ExecuteHandler(object sender, EventArgs e) { Reach(); }
        }

        [Fact]
        public void EveryCommandReachesTheHandlerItNames()
        {
            // The package is sited on Studio before it is asked for the command service.
            var package = new RecordingPackage();
            package.SetSite(Studio);
            var service = (IMenuCommandService)((IServiceProvider)package).GetService(typeof(IMenuCommandService));
            // Every field of PkgCmdIDList is taken as a command ID. The count check fails when an
            // ID is added or removed without updating this test.
            var ids = typeof(CVMenusPackageBase).Assembly.GetType("CVMenus.PkgCmdIDList").GetFields();

            Assert.Equal(25, ids.Length);
            foreach (var id in ids)
            {
                package.Reached = null;
                // Each field holds a uint command ID, invoked under the package's command-set
                // GUID. The field name is the failure message, so a failure names the broken
                // command.
                Assert.True(service.GlobalInvoke(new CommandID(new Guid("7a9ed740-56b2-4d9d-9869-d9a01eacf21f"), (int)(uint)id.GetValue(null))), id.Name);
                // Removing "Toolbar" from the field name lets a toolbar ID expect the same handler
                // as its menu counterpart. This is how the 25 IDs share the 18 overridden
                // handlers.
                Assert.Equal(id.Name.Replace("Toolbar", ""), package.Reached);
            }
        }

        [Theory]
        [InlineData("ProjectConfigureBtn1", "Configure p")]
        [InlineData("DisplayBuildInfoBtn1", "Build Information for p")]
        [InlineData("DisplayFunctionCallTreeBtn1", "Function Call Tree for p")]
        public void CodeVisionCommandsShowOnlyForCodeVisionProjects(string command, string text)
        {
            Create("main.c");
            Write("p.fct", "main\n");
            // The command text carries the project name, here p.
            Assert.True(Studio.Command(command).Visible);
            Assert.Equal(text, Studio.Command(command).Text);

            // Opening a project of another toolchain makes it the active one, and then these
            // commands must hide.
            OpenOther("com.Atmel.AVRGCC8.C");
            Assert.False(Studio.Command(command).Visible);
        }

        [Theory]
        [InlineData("AddProjectCVBtn1")]
        [InlineData("AddProjectCWBtn1")]
        public void AddProjectShowsOnlyWithAProject(string command)
        {
            // With no solution open, the add-project commands are hidden.
            Assert.False(Studio.Command(command).Visible);
            OpenOther("com.Atmel.AVRGCC8.C");
            Assert.True(Studio.Command(command).Visible);
        }

        /// <summary>
        /// Runs once in the test folder and once in a subfolder whose name has a non-ASCII
        /// character.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("pr\u00fcf")]
        public void AddProjectByCodeWizardAddsItToTheSolution(string folder)
        {
            Studio.Create(PathOf(Path.Combine(folder, "p.cproj")), "ATmega328P", new[] { "main.c" });

            Assert.True(Studio.Menu("AddProjectCWBtn1"));

            // The wizard's project is placed in a wizard subfolder beside p.cproj and becomes the
            // second project.
            Assert.Equal(new[] { PathOf(Path.Combine(folder, "p.cproj")), PathOf(Path.Combine(folder, "wizard/wizard.cproj")) }, Studio.Projects.Select(p => p.FullName));
            // The solution file lists the new project by a backslash path relative to the solution
            // folder.
            Assert.Contains("\"wizard\\wizard.cproj\"", File.ReadAllText(PathOf(Path.Combine(folder, "p.atsln"))));
            // Afterwards the active project uses the CodeVisionAVR toolchain.
            Assert.Equal(CodeVision, Studio.ActiveProject.ToolchainName);
        }
    }
}
