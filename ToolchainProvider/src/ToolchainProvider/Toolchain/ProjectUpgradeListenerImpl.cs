/*
 * Handles Studio project events for CodeVisionAVR projects. On creation it runs the CodeVisionAVR
 * executable to make a .prj file and stores the quoted .prj name as toolchain settings for Debug
 * and Release. On a device change it pulls that name back out of the settings XML and runs the
 * executable with the new device. Before an upgrade it renames older toolchain names by appending
 * the project language. Projects that do not match fall through to the base listener.
 */
namespace ToolchainProvider.Toolchain
{
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Xml.Linq;

	using Microsoft.Win32;

	using Atmel.Studio.Extensibility.Toolchain;
	using Atmel.Studio.Services;

	using global::ToolchainProvider.Toolchain.C;

	/// Реализация ATProjectListener, который используется при смене устройств и/или обновлении проектов. Используется для того, чтобы
	/// установить и/или обновить  настройки проекта.
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Interoperability", "CA1405:ComVisibleTypeBaseTypesShouldBeComVisible")]
	[Export(typeof( ATProjectListener ) )]
	public class ProjectUpgradeListenerImpl : ATProjectListener {
		/// При смене устройства в проекте CodeVisionAVR новое устройство передаётся компилятору.
		public override void OnDeviceChanged(DeviceChangedEventArgs args)
        {
			if (CVUtils.ProjectUtils.IsCVAVRToolChain(args.ProjectHandle))
			{
				var handle = args.ProjectHandle;
				string toolChainSetting = handle.GetProperty("ToolchainSettings", CVUtils.ProjectUtils.GetCurrentBuildConfiguration());
				// Cuts out the text between the tags by position; "<CVProjectPath>" is 15
				// characters long. For a stored name demo.prj in quotes and device DEV, the quotes
				// are trimmed and re-added, giving the arguments "demo.prj" -d DEV.
				int posb = toolChainSetting.IndexOf("<CVProjectPath>");
				if (posb >= 0)
				{
					int pose = toolChainSetting.IndexOf("</CVProjectPath>");
					if (pose >= 0)
					{
						posb = posb + 15;
						toolChainSetting = toolChainSetting.Substring(posb, pose - posb);
						string arg = "\"" + toolChainSetting.Trim('"') + "\" -d " + handle.DeviceName;
						ProcessUtils.ExecuteCommand(CVAVRConfig.CVAVRExePath, arg, handle.ProjectFolder);
					}
				}
				// CodeVisionAVR projects return here even when the tags are missing, so the base
				// handler is not reached for them.
				return;
			}

			base.OnDeviceChanged(args);
		}

		public override void OnBeforeProjectUpgrade(ProjectUpgradeEventArgs args) {
			var handle = args.Project;

			if(handle != null && handle.ToolchainName != null)
            {
				// Upgrade tool chain from old version
				bool newVers = ( handle.ToolchainName.Equals( "com.Atmel.AVRGCC32" ) ||
								handle.ToolchainName.Equals( "com.Atmel.AVRGCC" ) ||
								handle.ToolchainName.Equals( "com.JalvaTor.CodeVisionAVR" ) );
				if( newVers ) {
					string language = handle.GetProperty("Language");
					// For example, com.JalvaTor.CodeVisionAVR with language C becomes
					// com.JalvaTor.CodeVisionAVR.C, the name that ToolchainProvider.Supported
					// accepts.
					string toolchainname = handle.ToolchainName + "." + language;
					handle.SetProperty("ToolchainName", toolchainname);
					return;
				}
			}

			base.OnBeforeProjectUpgrade(args);
		}

		//***********************************************Project Listener implementation
		/// При создании проекта CodeVisionAVR создаётся файл проекта компилятора и задаются настройки тулчейна.
		public override void OnProjectCreated(ProjectCreatedEventArgs args) {
			var handle = args.ProjectHandle;

			if (CVUtils.ProjectUtils.IsCVAVRToolChain(handle))
			{
				string prjName = "\"" + handle.Name + ".prj\"";
				PrjFileUpdater prjFile = new PrjFileUpdater(prjName);
				var files = new System.Collections.Generic.List<string>(handle.GetFiles());
				int index = 0;
				foreach (string file in files.ToArray())
				{
					// A leading .\ is stripped from each project-relative file name before the
					// names go to the executable and the .prj file list.
					if (file.IndexOf(".\\") == 0)
					{
						files[index] = files[index].Remove(0, 2);
					}
					index++;
				}
				// files[0] requires at least one project file; the arguments read "demo.prj" -n
				// DEV "main.c", and SetFileList is called only after the executable has run.
				string arg = prjName + " -n " + handle.DeviceName + " \"" + files[0] + "\"";
				ProcessUtils.ExecuteCommand(CVAVRConfig.CVAVRExePath, arg, handle.ProjectFolder);
				prjFile.SetFileList(files);
				
				CVProjectToolchainOptions toolchainOptions = new CVProjectToolchainOptions();
				// Holds the quoted name, which OnDeviceChanged later unquotes.
				toolchainOptions.CCompiler.MiscellaneousSettings = prjName;
				string data = CVProjectToolchainOptionsSerializer.GetXML(toolchainOptions);
				handle.SetProperty("ToolchainSettings", data, "Debug");
				handle.SetProperty("ToolchainSettings", data, "Release");
				return;
			}

			base.OnProjectCreated(args);
		}
    }
}
