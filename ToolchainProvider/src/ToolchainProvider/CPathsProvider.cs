/*
 * Describes the CodeVisionAVR build tools to the toolchain framework, building a new tool
 * information object through the ToolchainComponentFactory helpers on each property read. Only the
 * C compiler points at the configured CodeVisionAVR executable; the linker, archiver, assembler
 * and preprocessing assembler all name "echo" as their command.
 */
namespace ToolchainProvider
{
	using Atmel.Studio.Extensibility.Toolchain;
	using Atmel.Studio.Library;

	using Atmel.Studio.Library.Toolchain;

    class CPathsProvider: ToolchainComponentFactory
    {
	    private readonly string _flavouredToolchainPath;

	    public CPathsProvider(string toolchainPath)
	    {
		    _flavouredToolchainPath = toolchainPath;
	    }

        internal CCompilerToolInformation CCompilerToolInformation {
            get
            {
				// Compiles .c sources to .o objects, using the executable path read from
				// CVAVRConfig at the time of the call.
				return ToolchainComponentFactory.CreateCCompilerInformation
					(
						CVAVRConfig.CVAVRExePath,
						new[] { ".c" },
						".o",
						"CodeVisionAVR C Compiler"
					);
            }
        }

        internal LinkerToolInformation LinkerToolInformation {
            get
            {
				// Maps .o objects to a .cof output; the tools below map .o to .a, and .asm to .obj
				// or .hex.
				return ToolchainComponentFactory.CreateLinkerInformation
					(
						"echo", new[] { ".o" },
						".cof",
						"CodeVisionAVR  C Linker",
						"output file prefix"
					);
            }
        }

        internal ArchiverToolInformation ArchiverToolInformation {
            get
            {
				return ToolchainComponentFactory.CreateArchiverInformation
					(
						"echo",
						new[] { ".o" },
						".a",
						"CodeVisionAVR  C Archiver",
                        "lib"
					);
            }
        }

        internal AssemblerToolInformation AssemblerToolInformation {
            get
            {
                return ToolchainComponentFactory.CreateAssemblerInformation
					(
						"echo",
						new[] { ".asm" },
						".obj",
						"CodeVisionAVR  Assembler",
						".lst"
					);
            }
        }

        internal PreprocessingAssemblerToolInformation PreprocessingAssemblerToolInformation {
            get
            {
				return ToolchainComponentFactory.CreatePreprocessingAssemblerInformation
					(
						"echo",
						new[] { ".asm" },
						".hex",
						"CodeVisionAVR  Preprocessing Assembler"
					);
            }
        }
    }
}
