// Stand-in for Atmel Studio's toolchain extensibility API (Atmel.Studio.Extensibility.Toolchain):
// only the types and members that the extension and the stand-in Atmel Studio call.
namespace Atmel.Studio.Extensibility.Toolchain
{
    using System;
    using System.Collections.Generic;

    public enum Platforms { x86 }

    public enum Language { C }

    public enum FileType { CHs }

    public enum BuildOutputArtifactType { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SupportedLanguagesAttribute : Attribute
    {
        public SupportedLanguagesAttribute(Language[] languages)
        {
            Languages = languages;
        }

        public Language[] Languages { get; private set; }
    }

    public interface IToolchainFactory
    {
        IToolchain Create(string name);
        IEnumerable<string> GetCreatableToolchainNames();
        IToolchainPackagesManager GetPackagesManager(string name);
        bool Supported(string name);
    }

    public interface IToolchain
    {
        ToolchainInfo Info { get; }
    }

    public interface ICCompilerToolchain : IToolchain
    {
        CCompilerToolInformation Compiler { get; }
        LinkerToolInformation Linker { get; }
        AssemblerToolInformation Assembler { get; }
        PreprocessingAssemblerToolInformation PreprocessingAssembler { get; }
        ArchiverToolInformation Archiver { get; }
        ProjectToolchainOptions CreateProjectToolchainOptions(string toolchainSettings, string deviceName);
        INavigationViewInformation GetNavigationViewInformationProvider(string outputDirectory, string outputType, string outputFile);
    }

    public interface ICppCompilerToolchain : IToolchain { }

    public interface IAssemblerToolchain : IToolchain { }

    public interface IToolchainPackagesManager
    {
        IList<ToolchainPackage> Packages { get; }
    }

    public class ToolchainPackage
    {
        public ToolchainPackage(string name, string path, bool isDefault)
        {
            Name = name;
            Path = path;
            IsDefault = isDefault;
        }

        public string Name { get; private set; }
        public string Path { get; private set; }
        public bool IsDefault { get; private set; }
    }

    public class ToolchainInfo
    {
        public ToolchainInfo(string name, Version version, Platforms platform, Language language, string title, string category)
        {
            Name = name;
            Version = version;
            Title = title;
            Category = category;
        }

        public string Name { get; private set; }
        public Version Version { get; private set; }
        public string Title { get; private set; }
        public string Category { get; private set; }
    }

    public abstract class ToolInformation
    {
        protected ToolInformation(string fullPath, string title)
        {
            FullPath = fullPath;
            Title = title;
        }

        public string FullPath { get; private set; }
        public string Title { get; private set; }
    }

    public class CCompilerToolInformation : ToolInformation
    {
        public CCompilerToolInformation(string fullPath, string title) : base(fullPath, title) { }
    }

    public class LinkerToolInformation : ToolInformation
    {
        public LinkerToolInformation(string fullPath, string title) : base(fullPath, title) { }
    }

    public class AssemblerToolInformation : ToolInformation
    {
        public AssemblerToolInformation(string fullPath, string title) : base(fullPath, title) { }
    }

    public class PreprocessingAssemblerToolInformation : ToolInformation
    {
        public PreprocessingAssemblerToolInformation(string fullPath, string title) : base(fullPath, title) { }
    }

    public class ArchiverToolInformation : ToolInformation
    {
        public ArchiverToolInformation(string fullPath, string title) : base(fullPath, title) { }
    }

    public class CCompilerOptions
    {
        public string MiscellaneousSettings { get; set; }

        public virtual string CommandLine
        {
            get { return string.Empty; }
        }
    }

    public abstract class ProjectToolchainOptions
    {
        public abstract CCompilerOptions CCompiler { get; set; }
    }

    public interface IToolchainOptionsControlProvider { }

    public interface IBuildInformation { }

    public interface IBuildOutputLogParser { }

    public interface IDeviceSupportInformation { }

    public class BuildActivity { }

    public class BuildOutputLogMessage
    {
        public bool IsError { get; set; }
        public bool IsWarning { get; set; }
        public string FilePath { get; set; }
        public int LineNumber { get; set; }
        public int ColumnNumber { get; set; }
        public string LogMessageText { get; set; }
    }

    public interface INavigationViewInformation
    {
        IList<OutputNavigationViewData> GetOutputFiles();
        IList<DependenciesNavigationViewData> GetExternalDependencyFiles();
    }

    public class LabelsNavigationViewData { }

    public class OutputNavigationViewData
    {
        public string AbsolutePath { get; set; }
        public string File { get; set; }
    }

    // Solution Explorer lists a dependency once: two entries of the same file are equal.
    public class DependenciesNavigationViewData
    {
        public string AbsolutePath { get; set; }
        public string File { get; set; }
        public FileType FileType { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as DependenciesNavigationViewData;
            return other != null && other.AbsolutePath == AbsolutePath && other.File == File && other.FileType == FileType;
        }

        public override int GetHashCode()
        {
            return (AbsolutePath ?? string.Empty).GetHashCode();
        }
    }
}
