// Part of the stand-in Atmel Studio: a project (.cproj, MSBuild XML) kept over its file on disk, as
// the project listeners (IProjectHandle) and the automation model (EnvDTE.Project) see it. The
// properties without a condition are the project's; ToolchainSettings are per configuration; the
// Compile items are its files; the Configuration property is the active configuration.
namespace AtmelStudio
{
    using Atmel.Studio.Services;
    using EnvDTE;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    public class StudioProject : IProjectHandle
    {
        private static readonly XNamespace ns = "http://schemas.microsoft.com/developer/msbuild/2003";
        private readonly XDocument document;

        public StudioProject(string path)
        {
            FullName = Path.GetFullPath(path);
            document = File.Exists(FullName)
                ? XDocument.Load(FullName)
                : new XDocument(new XElement(ns + "Project", new XElement(ns + "PropertyGroup")));
            Dte = NewDte();
        }

        public string FullName { get; private set; }

        // The project as EnvDTE.Project
        public object Dte { get; private set; }

        public string Name
        {
            get { return Path.GetFileNameWithoutExtension(FullName); }
        }

        public string ProjectFolder
        {
            get { return Path.GetDirectoryName(FullName); }
        }

        public string DeviceName
        {
            get { return GetProperty("DeviceName"); }
        }

        public string ToolchainName
        {
            get { return GetProperty("ToolchainName"); }
        }

        public string Configuration
        {
            get { return GetProperty("Configuration") ?? "Debug"; }
        }

        // The property group of a configuration; for none, the first group without a condition
        private XElement Group(string configuration)
        {
            var groups = document.Root.Elements(ns + "PropertyGroup");
            var group = configuration == null
                ? groups.FirstOrDefault(g => g.Attribute("Condition") == null)
                : groups.FirstOrDefault(g => ((string)g.Attribute("Condition") ?? "").Contains("'" + configuration + "'"));

            if (group == null)
            {
                group = new XElement(ns + "PropertyGroup");
                if (configuration != null)
                    group.SetAttributeValue("Condition", " '$(Configuration)' == '" + configuration + "' ");
                document.Root.Add(group);
            }
            return group;
        }

        public string GetProperty(string name)
        {
            return GetProperty(name, null);
        }

        public string GetProperty(string name, string configuration)
        {
            return (string)Group(configuration).Element(ns + name);
        }

        public void SetProperty(string name, string value)
        {
            SetProperty(name, value, null);
        }

        public void SetProperty(string name, string value, string configuration)
        {
            Group(configuration).SetElementValue(ns + name, value);
        }

        public IEnumerable<string> GetFiles()
        {
            return document.Root.Elements(ns + "ItemGroup").Elements(ns + "Compile").Select(c => (string)c.Attribute("Include")).ToList();
        }

        public void AddFile(string path)
        {
            path = Path.GetFullPath(path);
            string folder = ProjectFolder + Path.DirectorySeparatorChar;
            string include = path.StartsWith(folder) ? path.Substring(folder.Length).Replace('/', '\\') : path;
            var group = document.Root.Elements(ns + "ItemGroup").FirstOrDefault(g => g.Elements(ns + "Compile").Any());

            if (group == null)
            {
                group = new XElement(ns + "ItemGroup");
                document.Root.Add(group);
            }
            group.Add(new XElement(ns + "Compile", new XAttribute("Include", include)));
            Save();
        }

        public void Save()
        {
            document.Save(FullName);
        }

        private string FullPath(string include)
        {
            return Path.Combine(ProjectFolder, include.Replace('\\', Path.DirectorySeparatorChar));
        }

        private object NewDte()
        {
            var configuration = new Com(typeof(EnvDTE.Configuration))
                .On("get_ConfigurationName", a => Configuration);
            var configurationManager = new Com(typeof(ConfigurationManager))
                .On("get_ActiveConfiguration", a => configuration.Object);
            // Item finds a property only by its name. A numeric index, which DTE's Properties.Item
            // also accepts, is taken as a name and gives ArgumentException. Properties lists only
            // the unconditioned group's elements plus ToolInstanceInfo.
            var properties = new Com(typeof(Properties))
                .On("Item", a => Property((string)a[0]))
                .On("GetEnumerator", a => ((IEnumerable)Group(null).Elements().Select(e => e.Name.LocalName)
                    .Concat(new[] { "ToolInstanceInfo" }).Select(Property).ToList()).GetEnumerator());

            return new Com(typeof(Project))
                .On("get_Name", a => Name)
                .On("get_FullName", a => FullName)
                .On("get_ConfigurationManager", a => configurationManager.Object)
                .On("get_Properties", a => properties.Object)
                .On("get_ProjectItems", a => Items(""))
                .Object;
        }

        private object Property(string name)
        {
            object value;

            if (name == "ToolInstanceInfo")
                value = String.IsNullOrEmpty(GetProperty("avrtool")) ? null : new ToolInstanceInfo(this);
            else if (Group(null).Element(ns + name) != null)
                value = GetProperty(name);
            else
                throw new ArgumentException("The project has no property " + name);

            // The property is read-only here: setting Value throws NotImplementedException instead
            // of changing the project. The value is read when the property is fetched, so a later
            // SetProperty does not update it.
            return new Com(typeof(Property))
                .On("get_Name", a => name)
                .On("get_Value", a => value)
                .Object;
        }

        // The items of a folder of the project ("" for the project itself): its files, and its subfolders that hold files
        private object Items(string folder)
        {
            return new Com(typeof(ProjectItems))
                .On("GetEnumerator", a => ((IEnumerable)ItemsIn(folder)).GetEnumerator())
                .On("get_Count", a => ItemsIn(folder).Count)
                .On("AddFromFile", a =>
                {
                    AddFile((string)a[0]);
                    return FileItem(GetFiles().Last());
                })
                .Object;
        }

        private List<object> ItemsIn(string folder)
        {
            var items = new List<object>();
            var folders = new List<string>();

            foreach (string include in GetFiles())
            {
                string path = include.Replace('\\', '/');
                if (!path.StartsWith(folder))
                    continue;

                string rest = path.Substring(folder.Length);
                int slash = Path.IsPathRooted(path) ? -1 : rest.IndexOf('/');
                if (slash < 0)
                {
                    items.Add(FileItem(include));
                }
                else if (!folders.Contains(rest.Substring(0, slash)))
                {
                    folders.Add(rest.Substring(0, slash));
                    items.Add(FolderItem(folder + rest.Substring(0, slash + 1)));
                }
            }
            return items;
        }

        private object FileItem(string include)
        {
            // FileNames ignores its index argument and always gives the single full path. Remove
            // deletes the Compile item and saves at once, with no file deleted from disk.
            return new Com(typeof(ProjectItem))
                .On("get_Name", a => Path.GetFileName(FullPath(include)))
                .On("get_Kind", a => EnvDTE.Constants.vsProjectItemKindPhysicalFile)
                .On("get_FileNames", a => FullPath(include))
                .On("get_ProjectItems", a => null)
                .On("Remove", a =>
                {
                    document.Root.Elements(ns + "ItemGroup").Elements(ns + "Compile").First(c => (string)c.Attribute("Include") == include).Remove();
                    Save();
                    return null;
                })
                .Object;
        }

        private object FolderItem(string folder)
        {
            return new Com(typeof(ProjectItem))
                .On("get_Name", a => Path.GetFileName(folder.TrimEnd('/')))
                .On("get_Kind", a => EnvDTE.Constants.vsProjectItemKindPhysicalFolder)
                .On("get_FileNames", a => FullPath(folder))
                .On("get_ProjectItems", a => Items(folder))
                .Object;
        }
    }

    // The project's programmer, as Atmel Studio's ToolInstanceInfo property gives it
    public class ToolInstanceInfo
    {
        private readonly StudioProject project;

        public ToolInstanceInfo(StudioProject project)
        {
            this.project = project;
        }

        public string getToolType()
        {
            return project.GetProperty("avrtool");
        }

        public Dictionary<string, object> GetToolOptions()
        {
            return new Dictionary<string, object>
            {
                { "InterfaceName", project.GetProperty("avrtoolinterface") },
                { "ComPort", project.GetProperty("ComPort") },
                { "InterfaceProperties", new Dictionary<string, object> { { "IspClock", project.GetProperty("IspClock") } } }
            };
        }
    }
}
