// Stand-in for Microsoft.Web.Administration (IIS), which can't be had here. It carries only the
// members SetupDatabase.SetInstanceAndCredentials calls, and reads sites, applications and virtual
// directories from an applicationHost.config-style XML file named by the environment variable
// WELTAZO_IIS_CONFIG (default: %windir%\System32\inetsrv\config\applicationHost.config).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class ServerManager : IDisposable
    {
        public ServerManager()
        {
            string path = Environment.GetEnvironmentVariable("WELTAZO_IIS_CONFIG");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), @"System32\inetsrv\config\applicationHost.config");
            }
            XDocument doc = XDocument.Load(path);
            Sites = doc.Descendants("site").Select(s => new Site(s)).ToList();
        }

        public List<Site> Sites { get; private set; }

        /// <summary>The file is read whole by the constructor, so nothing stays open.</summary>
        public void Dispose()
        {
        }
    }

    public class Site
    {
        private readonly List<Application> applications;

        internal Site(XElement e)
        {
            Name = (string)e.Attribute("name");
            applications = e.Elements("application").Select(a => new Application(a)).ToList();
        }

        public string Name { get; private set; }

        public ApplicationCollection Applications => new ApplicationCollection(applications);
    }

    public class ApplicationCollection
    {
        private readonly List<Application> items;

        internal ApplicationCollection(List<Application> items)
        {
            this.items = items;
        }

        /// <summary>Null when no application has that path.</summary>
        public Application this[string path] =>
            items.FirstOrDefault(a => string.Equals(a.Path, path, StringComparison.OrdinalIgnoreCase));
    }

    public class Application
    {
        internal Application(XElement e)
        {
            Path = (string)e.Attribute("path");
            VirtualDirectories = e.Elements("virtualDirectory").Select(v => new VirtualDirectory(v)).ToList();
        }

        public string Path { get; private set; }

        public List<VirtualDirectory> VirtualDirectories { get; private set; }
    }

    public class VirtualDirectory
    {
        internal VirtualDirectory(XElement e)
        {
            PhysicalPath = Environment.ExpandEnvironmentVariables((string)e.Attribute("physicalPath") ?? string.Empty);
        }

        public string PhysicalPath { get; private set; }
    }
}
