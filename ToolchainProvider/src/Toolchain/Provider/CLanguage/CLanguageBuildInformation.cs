/*
 * Supplies the build information for C projects: one parser instance, created in the constructor
 * and returned on every request, and no custom build activities.
 */
namespace Toolchain.Provider.CLanguage {
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Linq;
    using System.Windows.Forms;
    using Atmel.Studio.Extensibility.Toolchain;

    class CLanguageBuildInformation : IBuildInformation {
        IBuildOutputLogParser parser = null;

        public CLanguageBuildInformation() {
            this.parser = new CLanguageBuildOutputParser();
        }

        public IBuildOutputLogParser GetBuildLogOutputParser() {
            return this.parser;
        }

        /// <summary>
        /// Returns an empty sequence whatever settings or device name are passed.
        /// </summary>
        public IEnumerable<BuildActivity> GetCustomBuildActivities(string toolchainSettings, string deviceName) {
            return Enumerable.Empty<BuildActivity>();
        }
    }
}
