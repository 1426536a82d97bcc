/*
 * Project toolchain options whose C compiler settings are a CVCompilerOptions instance and whose
 * string form is the XML built by CVProjectToolchainOptionsSerializer.
 */
namespace ToolchainProvider {
    using Toolchain.C;
    using Atmel.Studio.Extensibility.Toolchain;

    internal class CVProjectToolchainOptions : ProjectToolchainOptions {
        private CVCompilerOptions _compilerOptions;

        public CVProjectToolchainOptions() {
            this._compilerOptions = new CVCompilerOptions();
        }

        public override CCompilerOptions CCompiler {
            get {
                return this._compilerOptions;
            }
            set {
                // A value of any other CCompilerOptions type becomes null through the as cast.
                this._compilerOptions = value as CVCompilerOptions;
            }
        }

        public override string ToString() {
            return CVProjectToolchainOptionsSerializer.GetXML(this);
        }
    }
}
