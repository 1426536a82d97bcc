/*
 * Keeps a single project file name between sessions. Load reads it out of the serialized toolchain
 * options, and SettingToSave writes it back into a new options object as XML. The button starts
 * project configuration on its own.
 */
#region Using Directives

using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Xml.Serialization;



#endregion // Using Directives

namespace ToolchainProvider.Toolchain.C
{
    /// <summary>
    /// Interaction logic for ToolchainOptionsControl.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Interoperability", "CA1405:ComVisibleTypeBaseTypesShouldBeComVisible")]
    public partial class ToolchainOptionsControl : UserControl
    {

        /// <summary>
        /// Holds only the bare file name, without directory or quotes, and stays null until Load
        /// runs.
        /// </summary>
        string CVPrjFile;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ToolchainOptionsControl()
        {
            this.InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            CVUtils.ProjectUtils.ConfigureCVProject();
        }

        public void Load(
            string setting)
        {
            CVProjectToolchainOptions data = CVProjectToolchainOptionsSerializer.GetProjectToolchainOptions(setting);
            // Quotes are trimmed before Path.GetFileName, so a setting of "C:\p\a.prj" in quotes
            // is reduced to a.prj.
            CVPrjFile = Path.GetFileName(data.CCompiler.MiscellaneousSettings.Trim(new char[] { '"' }));
        }

        /// <summary>
        /// Serialize whatever you want to persist between sessions and return it.
        /// </summary>
        public string SettingToSave()
        {
            var opt = new CVProjectToolchainOptions();
            // Uses a new options object, so loaded settings other than this file name are not
            // carried over.
            opt.CCompiler.MiscellaneousSettings = CVPrjFile;
            return CVProjectToolchainOptionsSerializer.GetXML(opt);
        }
    }
}
