/*
 * Reports device support for C projects with no restrictions: every device is accepted, names pass
 * through unchanged, and no extra source files, include files or libraries are added.
 */
namespace Toolchain.Provider.CLanguage {
    using System.Collections.Generic;
    using System.Linq;
    using Atmel.Studio.Extensibility.Toolchain;

    public class CLanguageDeviceSupportInformation : IDeviceSupportInformation {
        public IEnumerable<string> GetAdditionalSourceFiles(string deviceName) {
            return Enumerable.Empty<string>();
        }

        public IEnumerable<string> GetIncludeFileNames(string deviceName) {
            return Enumerable.Empty<string>();
        }

        public IEnumerable<string> GetSupportedToolchainLibraries(string deviceName) {
            return Enumerable.Empty<string>();
        }

        public string GetToolchainFriendlyDeviceName(string name) {
            return name;
        }

        /// <summary>
        /// Returns true for any device name, including null.
        /// </summary>
        public bool IsSupported(string deviceName) {
            return true;
        }
    }
}
