// Stand-in for Atmel Studio's toolchain library (Atmel.Studio.Library.Toolchain): the factory of tool
// descriptions and the packages manager, only as the extension and the stand-in Atmel Studio call them.
namespace Atmel.Studio.Library.Toolchain
{
    using System.Collections.Generic;
    using Atmel.Studio.Extensibility.Toolchain;

    public class ToolchainComponentFactory
    {
        public static CCompilerToolInformation CreateCCompilerInformation(string path, string[] sourceExtensions, string outputExtension, string title)
        {
            return new CCompilerToolInformation(path, title);
        }

        public static LinkerToolInformation CreateLinkerInformation(string path, string[] objectExtensions, string outputExtension, string title, string outputFilePrefix)
        {
            return new LinkerToolInformation(path, title);
        }

        public static ArchiverToolInformation CreateArchiverInformation(string path, string[] objectExtensions, string outputExtension, string title, string prefix)
        {
            return new ArchiverToolInformation(path, title);
        }

        public static AssemblerToolInformation CreateAssemblerInformation(string path, string[] sourceExtensions, string outputExtension, string title, string listExtension)
        {
            return new AssemblerToolInformation(path, title);
        }

        public static PreprocessingAssemblerToolInformation CreatePreprocessingAssemblerInformation(string path, string[] sourceExtensions, string outputExtension, string title)
        {
            return new PreprocessingAssemblerToolInformation(path, title);
        }
    }

    public class AtmelToolchainPackagesManager : IToolchainPackagesManager
    {
        public AtmelToolchainPackagesManager(string name, List<ToolchainPackage> packages)
        {
            Name = name;
            Packages = packages;
        }

        public string Name { get; private set; }
        public IList<ToolchainPackage> Packages { get; private set; }
    }
}
