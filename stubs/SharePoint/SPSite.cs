// Stand-in for the SharePoint 2010 server object model (Microsoft.SharePoint), not SharePoint itself:
// the site is a folder on disk (setting SP_SITE_FOLDER), each of its subfolders a document library,
// and the site's address comes from the setting SP_SITE_URL.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.SharePoint
{
    public enum SPListTemplateType { DocumentLibrary = 101, SolutionCatalog = 121 }

    public class SPContext
    {
        /// <summary>
        /// A context for the configured site is always given, while in SharePoint Current is null
        /// outside a request.
        /// </summary>
        public static SPContext Current { get { return new SPContext(); } }

        public SPSite Site { get { return new SPSite(SPSite.ConfiguredUrl); } }

        public SPWeb Web { get { return Site.RootWeb; } }
    }

    public class SPSite : IDisposable
    {
        internal static string ConfiguredUrl { get { return (Environment.GetEnvironmentVariable("SP_SITE_URL") ?? "http://localhost").TrimEnd('/'); } }

        /// <summary>The site folder; like every SharePoint site, it has its Solution Gallery.</summary>
        internal static string Folder
        {
            get
            {
                string folder = Path.GetFullPath(Environment.GetEnvironmentVariable("SP_SITE_FOLDER") ?? "site");
                Directory.CreateDirectory(Path.Combine(folder, "Solution Gallery"));
                return folder;
            }
        }

        private static readonly Dictionary<string, SPUserSolutionCollection> solutions = new Dictionary<string, SPUserSolutionCollection>();
        private static readonly Dictionary<string, SPFeatureCollection> features = new Dictionary<string, SPFeatureCollection>();

        /// <summary>
        /// Any URL is accepted here, while SharePoint's constructor throws FileNotFoundException
        /// when no site exists at the address.
        /// </summary>
        public SPSite(string url) { Url = url.TrimEnd('/'); }

        public string Url { get; private set; }

        public SPWeb RootWeb { get { return new SPWeb(this); } }

        public SPWeb OpenWeb() { return RootWeb; }

        public SPUserSolutionCollection Solutions { get { return Shared(solutions, () => new SPUserSolutionCollection(this)); } }

        public SPFeatureCollection Features { get { return Shared(features, () => new SPFeatureCollection()); } }

        public IEnumerable<SPFeatureDefinition> FeatureDefinitions { get { return Solutions.SelectMany(s => s.Definitions); } }

        /// <summary>
        /// The template type is ignored; every call returns the Solution Gallery.
        /// </summary>
        public SPList GetCatalog(SPListTemplateType typeCatalog) { return RootWeb.Lists["Solution Gallery"]; }

        private T Shared<T>(Dictionary<string, T> perSite, Func<T> create)
        {
            lock (perSite)
            {
                T value;
                if (!perSite.TryGetValue(Url, out value))
                    perSite[Url] = value = create();
                return value;
            }
        }

        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        internal SPWeb(SPSite site) { Site = site; }

        public SPSite Site { get; private set; }

        public string Url { get { return Site.Url; } }

        public SPListCollection Lists { get { return new SPListCollection(this); } }

        public SPFolder GetFolder(string strUrl) { return new SPFolder(this, strUrl.Trim('/')); }

        public void Dispose() { }
    }

    public class SPListCollection : IEnumerable<SPList>
    {
        private readonly SPWeb web;

        internal SPListCollection(SPWeb web) { this.web = web; }

        public SPList this[string strListName]
        {
            get
            {
                if (!Directory.Exists(Path.Combine(SPSite.Folder, strListName)))
                    throw new ArgumentException("List '" + strListName + "' does not exist at site with URL '" + web.Url + "'.");
                return new SPDocumentLibrary(web, strListName);
            }
        }

        public IEnumerator<SPList> GetEnumerator()
        {
            return Directory.GetDirectories(SPSite.Folder).OrderBy(d => d, StringComparer.Ordinal)
                .Select(d => (SPList)new SPDocumentLibrary(web, Path.GetFileName(d))).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPList
    {
        internal SPList(SPWeb web, string title) { Title = title; RootFolder = new SPFolder(web, title); }

        public string Title { get; private set; }

        /// <summary>
        /// Every list reports DocumentLibrary here, the Solution Gallery included, which SharePoint
        /// reports as SolutionCatalog.
        /// </summary>
        public SPListTemplateType BaseTemplate { get { return SPListTemplateType.DocumentLibrary; } }

        public SPFolder RootFolder { get; private set; }

        public SPListItemCollection Items { get { return new SPListItemCollection(RootFolder); } }
    }

    public class SPDocumentLibrary : SPList
    {
        internal SPDocumentLibrary(SPWeb web, string title) : base(web, title) { }
    }

    public class SPFolder
    {
        private readonly SPWeb web;

        internal SPFolder(SPWeb web, string url) { this.web = web; Url = url; }

        public string Url { get; private set; }

        public string ServerRelativeUrl { get { return new Uri(web.Url).AbsolutePath.TrimEnd('/') + "/" + Url; } }

        internal string Path { get { return System.IO.Path.Combine(SPSite.Folder, Url); } }

        public SPFileCollection Files { get { return new SPFileCollection(this); } }
    }

    public class SPFileCollection
    {
        internal SPFileCollection(SPFolder folder) { Folder = folder; }

        public SPFolder Folder { get; private set; }

        /// <summary>Writes the file into the library's folder; urlOfFile is server-relative and URL-encoded.</summary>
        public SPFile Add(string urlOfFile, byte[] file, bool overwrite)
        {
            // The overwrite flag is ignored and an existing file is always replaced, while
            // SharePoint throws when overwrite is false and the file already exists.
            string name = Uri.UnescapeDataString(urlOfFile).Split('/').Last();
            string path = System.IO.Path.Combine(Folder.Path, name);
            Directory.CreateDirectory(Folder.Path);
            File.WriteAllBytes(path, file);
            return new SPFile(path);
        }
    }

    public class SPFile
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        internal SPFile(string path) { this.Path = path; }

        internal string Path { get; private set; }

        public string Name { get { return System.IO.Path.GetFileName(Path); } }

        /// <summary>Each file keeps the ID it was first given; IDs count up per library from 1.</summary>
        public SPListItem Item
        {
            get
            {
                lock (ids)
                {
                    int id;
                    if (!ids.TryGetValue(Path, out id))
                    {
                        string folder = System.IO.Path.GetDirectoryName(Path);
                        ids[Path] = id = ids.Keys.Count(k => System.IO.Path.GetDirectoryName(k) == folder) + 1;
                    }
                    return new SPListItem(this, id);
                }
            }
        }
    }

    public class SPListItem
    {
        /// <summary>
        /// Properties starts empty for each item object and Update saves nothing, so values written
        /// to it are lost, unlike in SharePoint.
        /// </summary>
        internal SPListItem(SPFile file, int id) { File = file; ID = id; Properties = new Hashtable(); }

        public int ID { get; private set; }

        public SPFile File { get; private set; }

        public Hashtable Properties { get; private set; }

        public void Update() { }
    }

    public class SPListItemCollection : IEnumerable<SPListItem>
    {
        private readonly SPFolder folder;

        internal SPListItemCollection(SPFolder folder) { this.folder = folder; }

        public void DeleteItemById(int id)
        {
            foreach (SPListItem item in this.Where(i => i.ID == id).ToList())
                File.Delete(item.File.Path);
        }

        public IEnumerator<SPListItem> GetEnumerator()
        {
            return Directory.GetFiles(folder.Path).OrderBy(f => f, StringComparer.Ordinal).Select(f => new SPFile(f).Item).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
