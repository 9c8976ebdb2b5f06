// Stand-in for the maker's configuration framework (LORVIVIO.Base.Configuration): reads config.xml
// in the folder that the environment variable LORVIVIO_TOOLSROOT names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace LORVIVIO.Base.Configuration
{
    public interface IConfig
    {
        IProject Project { get; }
        string ToolsRoot { get; }
    }

    public interface IProject
    {
        string Root { get; }
        IBranch DefaultBranch { get; }
        IDictionary<string, IBranch> Branches { get; }
    }

    public interface IBranch
    {
        string Name { get; }
        string Build { get; }
        string Metadata { get; }
    }

    /// <summary>
    /// Creates the configuration of the tools root.
    /// </summary>
    public static class ConfigFactory
    {
        public const string TOOLSROOT_VARIABLE = "LORVIVIO_TOOLSROOT";

        /// <summary>
        /// Reads config.xml of the tools root; paths in it are relative to the tools root.
        /// </summary>
        public static IConfig CreateConfig()
        {
            string toolsRoot = Path.GetFullPath(Environment.GetEnvironmentVariable(TOOLSROOT_VARIABLE) ?? ".");
            XElement project = XDocument.Load(Path.Combine(toolsRoot, "config.xml")).Root.Element("project");
            Func<XElement, string, string> path = (e, name) => Path.GetFullPath(Path.Combine(toolsRoot, (string)e.Attribute(name)));

            Dictionary<string, IBranch> branches = new Dictionary<string, IBranch>();
            foreach (XElement branch in project.Elements("branch"))
            {
                string name = (string)branch.Attribute("name");
                branches[name] = new Branch { Name = name, Build = path(branch, "build"), Metadata = path(branch, "metadata") };
            }
            return new Config
            {
                ToolsRoot = toolsRoot,
                Project = new Project { Root = path(project, "root"), DefaultBranch = branches[(string)project.Attribute("defaultBranch")], Branches = branches }
            };
        }

        private class Config : IConfig
        {
            public IProject Project { get; set; }
            public string ToolsRoot { get; set; }
        }

        private class Project : IProject
        {
            public string Root { get; set; }
            public IBranch DefaultBranch { get; set; }
            public IDictionary<string, IBranch> Branches { get; set; }
        }

        private class Branch : IBranch
        {
            public string Name { get; set; }
            public string Build { get; set; }
            public string Metadata { get; set; }
        }
    }
}
