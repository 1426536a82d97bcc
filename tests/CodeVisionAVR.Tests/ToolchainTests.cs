/*
 * Tests the toolchain side of the extension. They cover the factory registered for the
 * CodeVisionAVR toolchain name and its compiler, the compiler options built from a project's
 * ToolchainSettings XML, and the .prj and settings written when a project is created. They also
 * cover the chip update on a device change, the upgrade of old toolchain names, and listeners
 * ignoring projects of other toolchains.
 */
using System.IO;
using System.Linq;
using Atmel.Studio.Services;
using Xunit;

namespace CodeVisionAVR.Tests
{
    public class ToolchainTests : StudioTest
    {
        [Fact]
        public void RegistersTheCodeVisionToolchainWithItsCompiler()
        {
            // Exactly one registered factory may offer the CodeVisionAVR name.
            var factory = Studio.Toolchains.Single(f => f.GetCreatableToolchainNames().Contains(CodeVision));
            // That factory must not claim the GCC toolchain.
            Assert.False(factory.Supported("com.Atmel.AVRGCC8.C"));

            var compiler = Studio.GetCCompilerToolchain(CodeVision, AtmelStudio.Studio.Flavour).Compiler.FullPath;
            Assert.Equal("cvavr.exe", Path.GetFileName(compiler));
            Assert.True(File.Exists(compiler));
            // The compiler must also be the single package listed by the factory's package
            // manager.
            Assert.Equal(compiler, factory.GetPackagesManager(CodeVision).Packages.Single().Path);
        }

        [Theory]
        [InlineData("<CV><CVProjectPath>\"a b.prj\"</CVProjectPath></CV>", "\"a b.prj\"")]
        [InlineData("<CV />", null)]
        public void ToolchainOptionsComeFromTheToolchainSettings(string settings, string commandLine)
        {
            // CVProjectPath becomes the compiler command line as written, quotes included. Without
            // that element, the command line is null.
            var options = Studio.GetCCompilerToolchain(CodeVision, AtmelStudio.Studio.Flavour).CreateProjectToolchainOptions(settings, "ATmega8");
            Assert.Equal(commandLine, options.CCompiler.CommandLine);
        }

        [Fact]
        public void CreatedProjectGetsItsPrjAndToolchainSettings()
        {
            var project = Create("main.c", "util.c");

            // Creating the project writes p.prj with the device as chip type, the file count, and
            // the files numbered from F1.
            Assert.Equal("ATmega328P", Ini(PathOf("p.prj"), "Chip", "Type"));
            Assert.Equal("2", Ini(PathOf("p.prj"), "Files", "Files"));
            Assert.Equal("util.c", Ini(PathOf("p.prj"), "Files", "F2"));
            // Both configurations carry the quoted .prj name in their toolchain settings.
            foreach (var configuration in new[] { "Debug", "Release" })
                Assert.Contains("<CVProjectPath>\"p.prj\"</CVProjectPath>", new AtmelStudio.StudioProject(PathOf("p.cproj")).GetProperty("ToolchainSettings", configuration));
        }

        [Fact]
        public void DeviceChangeSetsTheChipOfThePrj()
        {
            Create("main.c");
            // Running the device action with ATmega16 must rewrite the chip type in p.prj.
            Studio.Run(null, "device", new[] { "ATmega16" });
            Assert.Equal("ATmega16", Ini(PathOf("p.prj"), "Chip", "Type"));
        }

        [Theory]
        [InlineData("com.JalvaTor.CodeVisionAVR", CodeVision)]
        [InlineData("com.Atmel.AVRGCC", "com.Atmel.AVRGCC.C")]
        [InlineData("com.Atmel.AVRGCC8.C", "com.Atmel.AVRGCC8.C")]
        public void UpgradeAddsTheLanguageToOldToolchainNames(string toolchain, string upgraded)
        {
            OpenOther(toolchain);
            // The upgrade appends .C only to names without the language, and names already ending
            // in .C stay as they are.
            Studio.Run(null, "upgrade", new string[0]);
            Assert.Equal(upgraded, new AtmelStudio.StudioProject(PathOf("other.cproj")).GetProperty("ToolchainName", null));
        }

        [Fact]
        public void ListenersLeaveOtherToolchainsProjectsAlone()
        {
            var project = OpenOther("com.Atmel.AVRGCC8.C");
            project.SetProperty("DeviceName", "ATmega8");
            // Every listener gets the created and device-changed events directly for a GCC
            // project.
            Studio.Listeners.ForEach(l => l.OnProjectCreated(new ProjectCreatedEventArgs(project)));
            Studio.Listeners.ForEach(l => l.OnDeviceChanged(new DeviceChangedEventArgs(project)));

            // Neither toolchain settings nor an other.prj may appear for that project.
            Assert.Null(project.GetProperty("ToolchainSettings", "Debug"));
            Assert.False(File.Exists(PathOf("other.prj")));
        }
    }
}
