// Stand-in for SharePoint's features, feature receivers and sandboxed (user) solutions, held in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using CabinetFile;

namespace Microsoft.SharePoint
{
    public enum SPFeatureScope { Farm, WebApplication, Site, Web }

    public enum SPFeatureDefinitionScope { None, Farm, Site, Web }

    public class SPFeatureReceiverProperties { }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties) { }

        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties) { }
    }

    public class SPFeature
    {
        internal SPFeature(Guid definitionId) { DefinitionId = definitionId; }

        public Guid DefinitionId { get; private set; }
    }

    public class SPFeatureCollection : IEnumerable<SPFeature>
    {
        private readonly List<SPFeature> active = new List<SPFeature>();

        public SPFeature this[Guid featureId] { get { return active.FirstOrDefault(f => f.DefinitionId == featureId); } }

        /// <summary>
        /// The force flag is ignored and an already active feature is returned as it is, where
        /// SharePoint throws unless force is true. No check is made that the feature is installed,
        /// and no feature receiver runs.
        /// </summary>
        public SPFeature Add(Guid featureId, bool force) { return this[featureId] ?? Activate(featureId); }

        public SPFeature Add(Guid featureId, bool force, SPFeatureDefinitionScope featdefScope) { return Add(featureId, force); }

        /// <summary>
        /// Only the entry is dropped; no FeatureDeactivating receiver runs, as it would in
        /// SharePoint.
        /// </summary>
        public void Remove(Guid featureId) { active.RemoveAll(f => f.DefinitionId == featureId); }

        private SPFeature Activate(Guid featureId)
        {
            var feature = new SPFeature(featureId);
            active.Add(feature);
            return feature;
        }

        public IEnumerator<SPFeature> GetEnumerator() { return active.ToList().GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPFeatureDefinition
    {
        public Guid Id { get; internal set; }

        public SPFeatureScope Scope { get; internal set; }

        public bool ActivateOnDefault { get; internal set; }

        public Guid SolutionId { get; internal set; }
    }

    public class SPUserSolution
    {
        public Guid SolutionId { get; internal set; }

        public string Name { get; internal set; }

        internal List<SPFeatureDefinition> Definitions { get; set; }
    }

    public class SPUserSolutionCollection : IEnumerable<SPUserSolution>
    {
        private readonly SPSite site;
        private readonly List<SPUserSolution> solutions = new List<SPUserSolution>();

        internal SPUserSolutionCollection(SPSite site) { this.site = site; }

        /// <summary>Activates the package held by the Solution Gallery item with this ID.</summary>
        public SPUserSolution Add(int solutionGalleryItemId)
        {
            SPFile file = site.GetCatalog(SPListTemplateType.SolutionCatalog).Items.First(i => i.ID == solutionGalleryItemId).File;
            var package = new WspPackage(file.Path);
            var solution = new SPUserSolution { SolutionId = package.SolutionId, Name = file.Name, Definitions = package.Features };
            solutions.Add(solution);
            return solution;
        }

        public void Remove(SPUserSolution solution) { solutions.Remove(solution); }

        public IEnumerator<SPUserSolution> GetEnumerator() { return solutions.ToList().GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>What a .wsp package declares in its manifest.xml and feature.xml entries.</summary>
    internal class WspPackage
    {
        public Guid SolutionId;
        public bool ContainsGlobalAssembly;
        public List<SPFeatureDefinition> Features = new List<SPFeatureDefinition>();

        public WspPackage(string path)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var cabinet = new TCabinetFile(path) { IgnoreInsidePath = false, OutputDirectory = folder };
            try
            {
                foreach (TFile file in cabinet)
                {
                    bool manifest = file.Name.Equals("manifest.xml", StringComparison.OrdinalIgnoreCase);
                    if (!manifest && !file.Name.Equals("feature.xml", StringComparison.OrdinalIgnoreCase))
                        continue;
                    cabinet.Extract(file.FullName);
                    var xml = new XmlDocument { XmlResolver = null };
                    xml.Load(Path.Combine(folder, file.FullName.Replace('\\', Path.DirectorySeparatorChar)));
                    XmlElement root = xml.DocumentElement;
                    if (manifest)
                    {
                        SolutionId = new Guid(root.GetAttribute("SolutionId"));
                        ContainsGlobalAssembly = root.GetElementsByTagName("Assembly").Cast<XmlElement>()
                            .Any(a => a.GetAttribute("DeploymentTarget") == "GlobalAssemblyCache");
                    }
                    else
                        Features.Add(new SPFeatureDefinition
                        {
                            Id = new Guid(root.GetAttribute("Id")),
                            Scope = (SPFeatureScope)Enum.Parse(typeof(SPFeatureScope), root.GetAttribute("Scope"), true),
                            ActivateOnDefault = !root.GetAttribute("ActivateOnDefault").Equals("FALSE", StringComparison.OrdinalIgnoreCase)
                        });
                }
            }
            finally
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
            Features.ForEach(f => f.SolutionId = SolutionId);
        }
    }
}
