namespace ToolchainProvider
{
	using System;
	using System.Runtime.InteropServices;
	using Microsoft.VisualStudio.Shell;

	/// Данный атрибут регистрирует пакет для обнаружения Visual Studio.
	/// Этот атрибут необходим для регистрации окна информации о пакете (разименование в диалоге «О программе»).
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[InstalledProductRegistration("#110", "#112", "1.0", IconResourceID = 400)]
	// Данный атрибут обеспечивает уникальность GUID данного пакета.
	[Guid(GuidList.guidAvrStudioToolchainExtensionPackageString)]

	// Чтобы класс пакета мог быть обнаружен загрузчкиком VisualStudio, необходимо пометить его атрибутом PackageRegistration.
	public sealed class AvrStudioToolchainExtensionPackage : Package {
		/// Конструктор данного класса выполняется без фактической инициализации. Вся инициализация пакета должна осуществляться в
		/// методе Initialize.
		public AvrStudioToolchainExtensionPackage() {
		}

		/// В текущий момент метод не предоставляет никакой существенной функциональности. Любая инициализация пакета должна
		/// осуществляться здесь (вместо в конструкторе).
		protected override void Initialize() {
			// Keep the base call. Any setup added here goes after it, since the constructor does
			// none and the base Package sets up the package's services.
			base.Initialize();
		}
	}
}
