// Stand-in for SharePoint's farm administration (Microsoft.SharePoint.Administration), held in memory:
// one farm, one web service with one web application whose one site is the configured site.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.SharePoint.UserCode;

namespace Microsoft.SharePoint.Administration
{
    public enum SPObjectStatus { Online, Disabled, Offline, Unprovisioning, Provisioning, Upgrading }

    public class SPFarm
    {
        public static SPFarm Local { get; } = new SPFarm();

        public SPSolutionCollection Solutions { get; } = new SPSolutionCollection();

        public IEnumerable<SPService> Services { get { return new SPService[] { SPWebService.ContentService }; } }

        /// <summary>The stand-in's one user runs as farm administrator.</summary>
        public bool CurrentUserIsAdministrator() { return true; }
    }

    public class SPSolution
    {
        internal SPSolutionCollection Owner;

        public Guid Id { get; internal set; }

        public bool ContainsGlobalAssembly { get; internal set; }

        public bool Deployed { get; private set; }

        /// <summary>
        /// All three arguments are ignored and nothing is deployed; only the Deployed flag changes.
        /// </summary>
        public void DeployLocal(bool globalInstallWPPackDlls, Collection<SPWebApplication> webApplications, bool force) { Deployed = true; }

        public void RetractLocal() { Deployed = false; }

        public void Provision() { }

        public void Delete() { Owner.Remove(this); }
    }

    public class SPSolutionCollection : IEnumerable<SPSolution>
    {
        private readonly List<SPSolution> solutions = new List<SPSolution>();

        public SPSolution this[Guid id] { get { return solutions.First(s => s.Id == id); } }

        /// <summary>Adds the .wsp package at this path to the farm's solution store.</summary>
        public SPSolution Add(string path)
        {
            var package = new WspPackage(path);
            var solution = new SPSolution { Owner = this, Id = package.SolutionId, ContainsGlobalAssembly = package.ContainsGlobalAssembly };
            // A solution with the same ID is replaced here, while SharePoint's Add throws when the
            // solution store already holds that solution.
            solutions.RemoveAll(s => s.Id == solution.Id);
            solutions.Add(solution);
            return solution;
        }

        internal void Remove(SPSolution solution) { solutions.Remove(solution); }

        public IEnumerator<SPSolution> GetEnumerator() { return solutions.ToList().GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPService { }

    public class SPWebService : SPService
    {
        public static SPWebService ContentService { get; } = new SPWebService();

        public static SPWebService AdministrationService { get; } = new SPWebService();

        public SPFeatureCollection Features { get; } = new SPFeatureCollection();

        public IEnumerable<SPWebApplication> WebApplications { get { return new[] { SPWebApplication.Configured }; } }
    }

    public class SPApplicationPool
    {
        public string Name { get; internal set; }

        public SPObjectStatus Status { get; internal set; }
    }

    public class SPWebApplication
    {
        internal static readonly SPWebApplication Configured = new SPWebApplication();

        /// <summary>The pool's name comes from the setting SP_APP_POOL.</summary>
        public SPApplicationPool ApplicationPool { get; } = new SPApplicationPool
        {
            Name = Environment.GetEnvironmentVariable("SP_APP_POOL") ?? "SharePoint - 80",
            Status = SPObjectStatus.Online
        };

        public IEnumerable<SPSite> Sites { get { return new[] { new SPSite(SPSite.ConfiguredUrl) }; } }

        /// <summary>
        /// The address is ignored: every request URI gives the one configured web application.
        /// </summary>
        public static SPWebApplication Lookup(Uri requestUri) { return Configured; }
    }

    public class SPUserCodeService
    {
        public static SPUserCodeService Local { get; } = new SPUserCodeService();

        public int WorkerProcessExecutionTimeout { get; set; }

        /// <summary>The operations that sandboxed code may call through SPUtility.ExecuteRegisteredProxyOperation.</summary>
        public List<SPProxyOperationType> ProxyOperationTypes { get; } = new List<SPProxyOperationType>();

        /// <summary>
        /// Nothing is persisted here, while SharePoint's Update writes the service settings to the
        /// configuration database.
        /// </summary>
        public void Update() { }
    }
}
