/*
 * C compiler options whose command line is exactly MiscellaneousSettings, which project creation
 * fills with the quoted .prj file name.
 */
namespace ToolchainProvider.Toolchain.C {
	using Atmel.Studio.Extensibility.Toolchain;

	internal class CVCompilerOptions : CCompilerOptions {
		//*********************************************** Свойства
		public string WorkingDir { get; set; }

		//*********************************************** Перегрузки
		public override string CommandLine
		{
			get { return this.MiscellaneousSettings; }
		}
	}
}
