namespace ToolchainProvider {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using Atmel.Studio.Extensibility.Toolchain;
	using Atmel.Studio;
	using Atmel.Studio.Library.Toolchain;
	using CVUtils;

	/// Поставщик набора средств: это вводная точка составного механизма, экспортируемого с помощью атрибута MEF.
	[Export( typeof( IToolchainFactory ) )]
	// Данный атрибут регистрирует языковые возможности для вышеупомянутых типов наборов инструментов, таким образом чтобы
	// система загрузки ориентировалась на данном поставщике при обнаружении соответствующего языка в атрибутах набора инструментов.
	[SupportedLanguages( new Language[] { Language.C } )]
	public class ToolchainProvider : IToolchainFactory {
		//***********************************************Toolchain Factory implementation
		/// Создать набор инструментов
		public IToolchain Create(string name) {
			// The C toolchain is returned for any name. Matching a name is left to Supported.
			return GetCCompilerToolchain();
		}

		//*********************************************** Provider Implementation

		public ICCompilerToolchain GetCCompilerToolchain() {
			return new CCompilerToolchain();
		}

		public ICppCompilerToolchain GetCppCompilerToolchain() {
			return null; // not supported now
		}

		public IAssemblerToolchain GetAssemblerToolchain() {
			return null;
		}

		/// API требует указать хотя бы одну поддерживаемую платформу, иначе наборы инструментов из данного пакета не будут
		/// зарегистрированы в системе. В текущий момент мы просто укажем только поддержку платформы x86.
		public Atmel.Studio.Extensibility.Toolchain.Platforms SupportedPlatform {
			get {
				return Atmel.Studio.Extensibility.Toolchain.Platforms.x86;
			}
		}

		/// API требует обеспечить список наборов инструментов, имена которых могут быть созданы с помощью данного поставщика.
		public IEnumerable<string> GetCreatableToolchainNames() {
			List<string> list = new List<string>();
			// This must match the id in CCompilerToolchain.Info and the name in Supported.
			list.Add( "com.JalvaTor.CodeVisionAVR.C" );
			return list;
		}

		/// API требует предоставить интерфейс, который управляет пакетами наборов инструментов.
		public IToolchainPackagesManager GetPackagesManager(string name) {
			// This runs before CVAVRConfig.CVAVRExePath is read, so the package takes the path as
			// it stands after this call.
			ProjectUtils.InitCVToolsDir(); // настройка пути к КодВижну

			ToolchainPackage toolchainPackage = new ToolchainPackage(
				"Native", // Name
				CVAVRConfig.CVAVRExePath,
				true );

			// The manager holds exactly one package, named "Native".
			return new AtmelToolchainPackagesManager( name, new List<ToolchainPackage>() { toolchainPackage } );
		}

		/// Поскольку в текущей реализации ни чего для этого не используется, то возвращается null.
		public IToolchainPackagesManager GetLabels() {
			return null;
		}

		public bool Supported(string name) {
			// The comparison is exact and case-sensitive. A null name throws.
			return name.Equals( "com.JalvaTor.CodeVisionAVR.C" );
		}
	}
}
