namespace ToolchainProvider {
	using System;
	using Atmel.Studio.Extensibility.Toolchain;
	using global::ToolchainProvider.Toolchain.C;
	using System.Collections.Generic;
	using global::Toolchain.Provider.CLanguage;

	/// Класс CCompilerToolchain представляет собой реализацию набора средств для компилятора C.
	public class CCompilerToolchain : ICCompilerToolchain {
		/// <summary>
		/// This keeps the package handed over by Setup. The toolchain does not get it on
		/// construction.
		/// </summary>
		private ToolchainPackage _toolchainPackage;

		public CCompilerToolchain() {
		}

		/// Эти свойства (атрибуты) описывают набор инструментов и предоставляют соответствующую информацию, используемую службами,
		/// предоставляемыми различными интерфейсами, начиная с IToolchain.
		public ToolchainInfo Info {
			// The id must match the name in ToolchainProvider.GetCreatableToolchainNames and
			// Supported, or the toolchain cannot be created or matched by name.
			get {
				return new ToolchainInfo(
					"com.JalvaTor.CodeVisionAVR.C", CVAVRConfig.CVAVRVersion,
					Atmel.Studio.Extensibility.Toolchain.Platforms.x86,
					Atmel.Studio.Extensibility.Toolchain.Language.C,
					"CodeVisionAVR C Compiler", "CodeVisionAVR");
			}
		}

		public Version Version {
			get {
				return CVAVRConfig.CVAVRVersion;
			}
		}

		public CCompilerToolInformation Compiler {
			get {
				// Each tool property builds a new CPathsProvider, so every read returns a fresh
				// information object.
				return new CPathsProvider( CVAVRConfig.CVAVRExePath ).CCompilerToolInformation;
			}
		}

		public LinkerToolInformation Linker {
			get {
				return new CPathsProvider( CVAVRConfig.CVAVRExePath ).LinkerToolInformation;
			}
		}

		public AssemblerToolInformation Assembler {
			get {
				return new CPathsProvider( CVAVRConfig.CVAVRExePath ).AssemblerToolInformation;
			}
		}

		public PreprocessingAssemblerToolInformation PreprocessingAssembler {
			get {
				return new CPathsProvider( CVAVRConfig.CVAVRExePath ).PreprocessingAssemblerToolInformation;
			}
		}

		public ArchiverToolInformation Archiver {
			get {
				return new CPathsProvider( CVAVRConfig.CVAVRExePath ).ArchiverToolInformation;
			}
		}

		public ProjectToolchainOptions CreateProjectToolchainOptions(string toolchainSettings, string deviceName) {
			// The settings are parsed as XML, so an empty or malformed string throws instead of
			// giving defaults. deviceName does not affect the result.
			CVProjectToolchainOptions options = CVProjectToolchainOptionsSerializer.GetProjectToolchainOptions( toolchainSettings );
			// запрос настроек в настройках проекта (вкладка Tool)
			return options;
		}

		/// Этот метод предоставляет элемент управления пользовательского интерфейса, который представляет свойства, отображаемую в
		/// пользовательском интерфейсе.
		public IToolchainOptionsControlProvider GetToolchainOptionsControlProvider() {
			// A new provider, and so a new options control, is returned on every call.
			return new CVToolchainOptionsControlProvider();
		}

		/// Данный метод предоставляет информацию о выходных файлах и внешних зависимостях для навигации.
		public INavigationViewInformation GetNavigationViewInformationProvider(string outputDirectory, string outputType, string outputFile) {
			return new CVNavigationViewInformation() {
				OutputDirectory = outputDirectory,
				OutputType = outputType,
				OutputFile = outputFile
			};
		}

		/// Данный метод предоставляет информацию о сборке, в том числе разбор сообщений сборки.
		public IBuildInformation GetBuildInformationProvider() {
			return new CLanguageBuildInformation();
		}

		/// Параметры настройки по умолчанию для новых проектов при условии применения данного набора инструментов. Значения
		/// представлены в формате ключ/значение.
		public IDictionary<string, string> GetDefaultToolchainFlags() {
			return new Dictionary<string, string>();
		}

		/// Информация о поддержке устройства указана здесь как: список дополнительных исходных файлов для добавления в
		/// проект, список заголовочных файлов, для согласованности.
		public IDeviceSupportInformation GetDeviceSupportInformationProvider() {
			return new CLanguageDeviceSupportInformation();
		}

		/// Если новый файл должен быть добавлен в проект, то здесь указывается его шаблон.
		public Dictionary<BuildOutputArtifactType, string> GetDefaultSourceFileContent() {
			return new Dictionary<BuildOutputArtifactType, string>();
		}

		/// В этом методе можно обеспечить возвращаемую информацию о версии конкретноинструментария для любых параметров
		public string GetToolVersion(string toolName) {
			// The same CodeVisionAVR version is returned whatever toolName is.
			return CVAVRConfig.CVAVRVersion.ToString();
		}

		public Dictionary<string, ulong> GetMemoryUsage(string outputFile) {
			// No memory figures are reported for any output file.
			return new Dictionary<string, ulong>();
		}

		public void Setup(ToolchainPackage package) {
			this._toolchainPackage = package;
		}
	}
}
