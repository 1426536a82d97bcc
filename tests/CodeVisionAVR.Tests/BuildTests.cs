using System.IO;
using System.Linq;
using System.Reflection;
using CVBuildTargets;
using Microsoft.Build.Framework;
using ToolchainProvider;
using Xunit;

namespace CodeVisionAVR.Tests
{
    public class BuildTests : StudioTest
    {
        /// <summary>
        /// The expected Output Files list is ListFiles followed by BinFiles, in that order.
        /// </summary>
        private static readonly string[] ListFiles = { "p.asm", "p.lst", "p.map" };
        private static readonly string[] BinFiles = { "p.elf", "p.hex", "p.rom", "p.eep" };

        /// <summary>
        /// Takes the first word of each indented line after the log line equal to part, up to the
        /// first unindented one: "Output Files", " p.asm …", " p.hex …", "Done" gives p.asm, p.hex.
        /// If part is absent, IndexOf gives -1 and the scan starts at the log's first line.
        /// </summary>
        private string[] Listed(string part)
        {
            var log = Studio.BuildLog;
            return log.Skip(log.IndexOf(part) + 1).TakeWhile(l => l.StartsWith(" ")).Select(l => l.Trim().Split(' ')[0]).ToArray();
        }

        [Fact]
        public void BuildReportsErrorsAndWarningsWithFileAndLineAndWritesNoOutput()
        {
            Create("main.c");
            Write("main.c", "void main(void)\n{\n#error no clock set\n#warning slow\n}\n");

            Assert.False(Studio.Build("build", new string[0]));
            Assert.Equal(new[] { "main.c(3): error: no clock set", "main.c(4): warning: slow" },
                Studio.BuildLog.Where(l => l.Contains("): ")).ToArray());
            Assert.False(Directory.Exists(PathOf("Debug/Exe")));
            Assert.Empty(Listed("Output Files"));
        }

        [Fact]
        public void BuildWritesTheOutputsOfTheConfigurationAndListsThemWithTheDependencies()
        {
            Create("main.c", "led.c");
            Write("led.h", "#define LED 5\n");
            // Both sources include led.h and main.c also names missing.h, which is never written;
            // the expected dependencies hold led.h once and no missing.h.
            Write("main.c", "#include \"led.h\"\n#include \"missing.h\"\nvoid main(void)\n{\n}\n");
            Write("led.c", "#include \"led.h\"\n");
            Write("startup.asm", "");
            // UseExternalStartup=1 is why startup.asm is expected among the dependencies.
            File.AppendAllText(PathOf("p.prj"), "[Compiler]\nUseExternalStartup=1\n");

            Assert.True(Studio.Build("build", new string[0]));
            // A Debug build expects -b and -dbg; the Release rebuild below expects -ba and -rel.
            Assert.Contains(Studio.BuildLog, l => l.EndsWith("cvavr.exe \"p.prj\" -b -rw -dbg "));
            Assert.Equal(ListFiles.Concat(BinFiles), Listed("Output Files"));
            Assert.True(File.Exists(PathOf("Debug/List/p.asm")) && File.Exists(PathOf("Debug/Exe/p.hex")));
            Assert.Equal(new[] { "led.h", "startup.asm" }, Listed("Dependencies"));
        }

        [Fact]
        public void DependenciesAreNotListedWhileAProjectIsAdded()
        {
            Create("main.c");
            Write("led.h", "");
            Write("main.c", "#include \"led.h\"\n");
            Studio.Build("build", new string[0]);
            var navigation = Studio.GetCCompilerToolchain(CodeVision, AtmelStudio.Studio.Flavour).GetNavigationViewInformationProvider(PathOf("Debug"), "Executable", "p");

            // ClearDependencyFiles is static, so it is set back right after; left set, later tests
            // in the same run could get an empty dependency list.
            CVAVRConfig.DisableAddDependencies();
            Assert.Empty(navigation.GetExternalDependencyFiles());
            CVAVRConfig.AllowAddDependencies();
            Assert.Single(navigation.GetExternalDependencyFiles());
        }

        [Fact]
        public void RebuildInReleaseWritesTheReleaseOutputs()
        {
            var project = Create("main.c");
            project.SetProperty("Configuration", "Release");

            Assert.True(Studio.Build("rebuild", new string[0]));
            Assert.Contains(Studio.BuildLog, l => l.EndsWith("cvavr.exe \"p.prj\" -ba -rw -rel "));
            Assert.True(File.Exists(PathOf("Release/Exe/p.hex")));
            Assert.Equal(ListFiles.Concat(BinFiles), Listed("Output Files"));
        }

        [Fact]
        public void CleanRemovesTheOutputs()
        {
            Create("main.c");
            Studio.Build("build", new string[0]);

            Assert.True(Studio.Build("clean", new string[0]));
            Assert.False(File.Exists(PathOf("Debug/Exe/p.hex")));
            Assert.Empty(Listed("Output Files"));
        }

        [Fact]
        public void CompileChecksOnlyTheSelectedFiles()
        {
            Create("main.c", "bad.c");
            Write("main.c", "#warning main\n");
            Write("bad.c", "#error bad\n");

            // Only main.c is named, so the #error in bad.c neither fails the build nor shows in
            // the log.
            Assert.True(Studio.Build("compile", new[] { "main.c" }));
            Assert.Contains("main.c(1): warning: main", Studio.BuildLog);
            Assert.DoesNotContain(Studio.BuildLog, l => l.Contains("bad"));
            Assert.False(File.Exists(PathOf("Debug/Exe/p.hex")));
        }

        /// <summary>
        /// Columns: tool, interface, ISP clock, COM port, ProgrammChip, expected extra options,
        /// expected ProgrammerType. An STK500 over ISP at 250000 on COM3 adds -p STK500 -com COM3
        /// -pi ISP_PDI -sck 250000 and type 1; with no clock the AVRISP mkII gets -sck 125000; JTAG
        /// gets no -sck; the simulator or ProgrammChip=0 add nothing and no type.
        /// </summary>
        [Theory]
        [InlineData("com.atmel.avrdbg.tool.stk500", "ISP", "250000", "COM3", "1", " -p STK500 -com COM3 -pi ISP_PDI -sck 250000", "1")]
        [InlineData("com.atmel.avrdbg.tool.stk500", "ISP", "125000", null, "1", " -p STK500 -com  -pi ISP_PDI -sck 125000", "1")]
        [InlineData("com.atmel.avrdbg.tool.ispmk2", "PDI", "", null, "1", " -p AVRISP2 -pi ISP_PDI -sck 125000", "3")]
        [InlineData("com.atmel.avrdbg.tool.jtagice3", "JTAG", "", null, "1", " -p JTAGICE3 -pi JTAG", "6")]
        [InlineData("com.atmel.avrdbg.tool.simulator", "", "", null, "1", "", null)]
        [InlineData("com.atmel.avrdbg.tool.stk500", "ISP", "", null, "0", "", null)]
        public void ProgrammerOptionsFollowTheProjectsTool(string tool, string toolInterface, string clock, string comPort, string programChip, string options, string programmerType)
        {
            var project = Create("main.c");
            project.SetProperty("avrtool", tool);
            project.SetProperty("avrtoolinterface", toolInterface);
            project.SetProperty("IspClock", clock);
            project.SetProperty("ComPort", comPort);
            File.AppendAllText(PathOf("p.prj"), "[AfterMake]\nProgrammChip=" + programChip + "\n");

            Assert.True(Studio.Build("build", new string[0]));
            // An empty options column leaves the plain Debug command line, still ending in one
            // space.
            Assert.Contains(Studio.BuildLog, l => l.EndsWith("\"p.prj\" -b -rw -dbg" + options + " "));
            Assert.Equal(programmerType, Ini(PathOf("p.prj"), "AfterMake", "ProgrammerType"));
            Assert.Equal(comPort, Ini(PathOf("p.prj"), "AfterMake", "ComPort"));
        }

        /// <summary>
        /// A linker error with no file is charged to CVTOOLTASK(0); the other lines keep their
        /// file(line).
        /// </summary>
        [Theory]
        [InlineData("Error: main.c(12): undefined symbol 'x'", "main.c(12): error: undefined symbol 'x'")]
        [InlineData("Library error: io.lib(2): bad object", "io.lib(2): error: bad object")]
        [InlineData("Linker error: undefined symbol 'f'", "CVTOOLTASK(0): error: undefined symbol 'f'")]
        [InlineData("Linker warning: main.c(7): stack too small", "main.c(7): warning: stack too small")]
        public void CompilerMessagesAreReformatted(string line, string logged)
        {
            // With the Studio as build engine, what the task logs lands in Studio.BuildLog; the
            // parser is non-public, hence the reflection call.
            var task = new CVToolTask { BuildEngine = Studio };
            typeof(CVToolTask).GetMethod("LogEventsFromTextOutput", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(task, new object[] { line, MessageImportance.High });
            Assert.Equal(logged, Studio.BuildLog.Single());
        }
    }
}
