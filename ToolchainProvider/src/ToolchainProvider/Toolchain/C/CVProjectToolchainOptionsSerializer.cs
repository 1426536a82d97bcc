/*
 * Converts project toolchain options to and from XML of the form
 * <CV><CVProjectPath>value</CVProjectPath></CV>, where value is the compiler's
 * MiscellaneousSettings.
 */
namespace ToolchainProvider.Toolchain.C {
	using System.Xml;
	using System.Xml.Linq;
	using System.IO;
	using Atmel.Studio.Extensibility.Toolchain;

	internal class CVProjectToolchainOptionsSerializer {
		public static string GetXML(CVProjectToolchainOptions toolchainOptions) {
			const string Root = "CV";

			XElement newCVProjectPathElement = new XElement(
				"CVProjectPath",
				(toolchainOptions != null && toolchainOptions.CCompiler != null) ? toolchainOptions.CCompiler.MiscellaneousSettings : string.Empty );

			XElement Options = new XElement(Root);
			Options.Add(newCVProjectPathElement);
			return Options.ToString();
		}

		public static CVProjectToolchainOptions GetProjectToolchainOptions(string xml) {
			var toolchainOptions = new CVProjectToolchainOptions();
			// With namespaces off and no resolver, the string is parsed without fetching any
			// external resources.
			using (XmlTextReader reader = new XmlTextReader(new StringReader(xml)) { Namespaces = false, XmlResolver = null }) {
				XElement CV = XElement.Load(reader);
				if (CV != null){
					XElement CVProjectPathElement = CV.Element("CVProjectPath");
					// A missing CVProjectPath leaves the freshly constructed default options.
					if (CVProjectPathElement != null){
						toolchainOptions.CCompiler.MiscellaneousSettings = CVProjectPathElement.Value;
					}
				}
			}
			return toolchainOptions;
		}
	}
}
