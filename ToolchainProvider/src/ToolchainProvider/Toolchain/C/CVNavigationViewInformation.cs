/*
 * Lists files for the navigation view of a CodeVisionAVR project. Output files are derived from
 * OutputFile by swapping extensions and are looked up in the configured list and binary folders.
 * Dependencies come from the header groups in the INI-style .prj file, read through the Win32
 * GetPrivateProfileString call, plus an optional startup.asm and vectors.asm from the project
 * folder. A candidate is added only if its file exists, and configuration flags can switch either
 * list off.
 */
namespace ToolchainProvider.Toolchain.C
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using Atmel.Studio.Extensibility.Toolchain;
	using System.Runtime.InteropServices;
	using System.IO;
	using System.Text;
	using Atmel.Studio.Services;
	using CVMenus;

	// Реализует <see cref="INavigationViewInformation" />: выходные файлы и внешние зависимости (заголовочные файлы из
	// файла проекта, startup.asm и vectors.asm). Метки не поддерживаются, возвращается пустой список.
    public class CVNavigationViewInformation: INavigationViewInformation
    {
	    // Определяет путь в относительных выходных файлах. Основная директория для поиска выходных файлов (зависит от
	    // конфигурации).
	    public string OutputDirectory { get; set; }

	    // Определяет выходной тип.
		public string OutputType { get; set; }

		// Определяет основное имя выходного файла.
		public string OutputFile { get; set; }

        /// <summary>
        /// Returns the number of characters copied into the buffer; a missing key copies the
        /// default instead, so a default of "0" returns 1 and a default of "" returns 0.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString")]
		[SuppressMessage("Microsoft.Globalization", "CA2101:SpecifyMarshalingForPInvokeStringArguments", MessageId = "5")]
		[SuppressMessage("Microsoft.Globalization", "CA2101:SpecifyMarshalingForPInvokeStringArguments", MessageId = "1")]
		[SuppressMessage("Microsoft.Globalization", "CA2101:SpecifyMarshalingForPInvokeStringArguments", MessageId = "2")]
		[SuppressMessage("Microsoft.Globalization", "CA2101:SpecifyMarshalingForPInvokeStringArguments", MessageId = "3")]
		[SuppressMessage("Microsoft.Globalization", "CA2101:SpecifyMarshalingForPInvokeStringArguments", MessageId = "0")]
		[SuppressMessage("Microsoft.Design", "CA1060:MovePInvokesToNativeMethodsClass")]
		private static extern UInt32 GetPrivateProfileString(
			string section,
			string key,
			string lpDefault,
			StringBuilder lpReturnedString,
			UInt32 nSize,
			string filePath);

		public IList<LabelsNavigationViewData> GetLabels() {
	        // Метки не обеспечиваются (not supported now)
	        return new List<LabelsNavigationViewData>();
        }

		/// <summary>
		/// Joins the folder and name with a backslash and appends an entry only when that file
		/// exists.
		/// </summary>
		void AddOutputFile(string fileName, string fileDir, ref List<OutputNavigationViewData> returnList)
		{
			string filePath = (fileDir + '\\') + fileName;

			if (File.Exists(filePath))
			{
				OutputNavigationViewData tmp = new OutputNavigationViewData();
				tmp.AbsolutePath = filePath;
				tmp.File = fileName;

				returnList.Add(tmp);
			}
		}
		
		/// <summary>
		/// Proceeds only when OutputDirectory exists, then looks for files in CVAVRConfig.List and
		/// CVAVRConfig.Bin. For OutputFile demo.elf it checks demo.asm, demo.lst and demo.map in
		/// List, then demo.elf, demo.hex, demo.rom and demo.eep in Bin, in that order.
		/// </summary>
		public IList<OutputNavigationViewData> GetOutputFiles() {
			var returnList = new List<OutputNavigationViewData>();

			if (!CVAVRConfig.ClearOutputFiles) {
				if (!String.IsNullOrEmpty(OutputDirectory) && Directory.Exists(OutputDirectory)) {
					string asmFile = Path.ChangeExtension(OutputFile, ".asm");

					AddOutputFile(asmFile, CVAVRConfig.List, ref returnList);
					AddOutputFile(Path.ChangeExtension(asmFile, ".lst"), CVAVRConfig.List, ref returnList);
					AddOutputFile(Path.ChangeExtension(asmFile, ".map"), CVAVRConfig.List, ref returnList);

					AddOutputFile(Path.ChangeExtension(asmFile, ".elf"), CVAVRConfig.Bin, ref returnList);
					AddOutputFile(Path.ChangeExtension(asmFile, ".hex"), CVAVRConfig.Bin, ref returnList);
					AddOutputFile(Path.ChangeExtension(asmFile, ".rom"), CVAVRConfig.Bin, ref returnList);
					AddOutputFile(Path.ChangeExtension(asmFile, ".eep"), CVAVRConfig.Bin, ref returnList);
				}
			}

			return returnList;
	    }

		/// <summary>
		/// Resolves the name against CVAVRConfig.PrjDir and adds it as a header-type dependency
		/// only if the file exists.
		/// </summary>
		void AddAsmDependencyFile(string fileName, ref List<DependenciesNavigationViewData> returnList)
		{
			string fullFileName = CVAVRConfig.PrjDir + '\\' + fileName;

			if (File.Exists(fullFileName))
			{
				DependenciesNavigationViewData tmp = new DependenciesNavigationViewData();
				tmp.AbsolutePath = fullFileName;
				tmp.File = fileName;
				tmp.FileType = FileType.CHs;
				returnList.Add(tmp);
			}
		}

		public IList<DependenciesNavigationViewData> GetExternalDependencyFiles() {
			// Called before the ClearDependencyFiles check, so it runs even when no dependencies
			// are returned.
			FunctionCallTreeView.DisplayFunctionCallTree(true);

			List<DependenciesNavigationViewData> returnList = new List<DependenciesNavigationViewData>();

			if (CVAVRConfig.ClearDependencyFiles == true)
			{
				// No dependentions genarated
				return returnList;
			}

			// dependedencies
			StringBuilder tmp = new StringBuilder(260); // MAX_PATH
			int i, j;

			// Relative paths in the .prj file resolve against the project folder, so the current
			// directory is switched there and restored just before returning.
			string saveCurDir = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory(CVAVRConfig.PrjDir);
			
			int HeaderFiles = 0;
			// The Files key in [HeadersList] gives the number of header groups; a missing key
			// yields "0" and therefore no groups.
			if (GetPrivateProfileString("HeadersList", "Files", "0", tmp, 260, CVAVRConfig.PrjPath) != 0)
			{
				HeaderFiles = Convert.ToInt32(tmp.ToString(), 10);
			}
			// Each group is a section Header1 to HeaderN with its own Files count and entries F1
			// to Fn; with Files=2, sections Header1 and Header2 are read.
			for (i = 1; i <= HeaderFiles; i++) //HeaderFiles - numbers of headers
			{
				string section = "Header" + i.ToString();
				int FilesNumbers = 0;
				if (GetPrivateProfileString(section, "Files", "0", tmp, 260, CVAVRConfig.PrjPath) != 0)
				{
					FilesNumbers = Convert.ToInt32(tmp.ToString(), 10);
				} // FilesNumbers - quantity of files in the group [HeaderX]

				for (j = 1; j <= FilesNumbers; j++)
				{
					if ((GetPrivateProfileString(section, "F" + j.ToString(), "", tmp, 260, CVAVRConfig.PrjPath) != 0)
						&& (!(tmp.ToString()).Equals("")))
					{
						// An invalid path skips only this entry, because the exception is
						// swallowed here.
						try
						{
							string fullPath;

							fullPath = Path.GetFullPath(tmp.ToString());

							if (File.Exists(tmp.ToString()))
							{
								DependenciesNavigationViewData one = new DependenciesNavigationViewData();
								one.AbsolutePath = fullPath;
								one.File = Path.GetFileName(tmp.ToString());
								one.FileType = FileType.CHs;
								if (returnList.IndexOf(one) < 0) // if !AlreadyExists in the returnList
								{
									returnList.Add(one);
								}
							}
						}
						catch { }
					}
				}
			}

			// These files are added after the header entries without a duplicate check.
			if (CVAVRConfig.UseExternalStartupASM) {
				AddAsmDependencyFile("startup.asm", ref returnList);
			}
			if (CVAVRConfig.UseVectorsASM) {
				AddAsmDependencyFile("vectors.asm", ref returnList);
			}

			Directory.SetCurrentDirectory(saveCurDir);

            return returnList;
	    }
    }
}
