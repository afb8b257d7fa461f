/*
 * A WPF installer window that reads every WSP package in a WSPS folder beside the executable and
 * shows the version-14.0 solutions it finds. The user picks an action for each solution and a
 * target site collection, and the window then installs or removes those solutions on the local
 * SharePoint farm. One button steps through three states. "_Pre-Check" checks the user's rights,
 * reads the packages into LocatedSolutions and fills the site list. "_Next" shows the action
 * panel, and "_Go" starts a BackgroundWorker. The per-row combos write each chosen InstallAction
 * into LocatedSolutions, and the worker reads those choices back. The worker reaches the UI,
 * including the selected site URL, only through Dispatcher.Invoke.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using CabinetFile;
using TelroDor.ToolClasses;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System;
using System.Xml;
using System.IO;
using System.Collections.ObjectModel;
using System.Reflection;

namespace TelroDor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        //toolclasses
        private readonly FeatureCollection<Feature> _featureData = new FeatureCollection<Feature>();
        /// <summary>
        /// Set while GetAllConfigFilesFromWsp walks one cabinet, and read again after the walk to
        /// attach the buffered features.
        /// </summary>
        private Feature _currentFeature;
        private Solution _currentSolution;

        /// <summary>
        /// Binding source for both list views and the list that PerformInstallActions walks, so the
        /// combos and the worker share these Solution objects.
        /// </summary>
        public SolutionCollection<Solution> LocatedSolutions = new SolutionCollection<Solution>();
        /// <summary>
        /// Holds the one web application looked up from the selected site during InstallSolution.
        /// </summary>
        private Collection<SPWebApplication> collWebApps;

        public MainWindow()
        {
            // Both start null; GetAllConfigFilesFromWsp fills them per package.
            this._currentFeature = null;
            this._currentSolution = null;
            // InitializeComponent must run first, because CollapseRegions touches controls that
            // only exist after the XAML is loaded.
            InitializeComponent();
            CollapseRegions();
        }

        #region Startpage Logic

        /// <summary>
        /// Progress bar and status label end up Collapsed, taking no space. The site caption and
        /// combo end up Hidden, so they keep their layout space while invisible.
        /// </summary>
        private void CollapseRegions()
        {
            // The site caption and combo are set Collapsed here and then Hidden further down, so
            // Hidden is their final state.
            lblSitesCaption.Visibility = Visibility.Collapsed;
            cmbSites.Visibility = Visibility.Collapsed;
            prgInstallProgress.Visibility = Visibility.Collapsed;
            lblInstallStatus.Visibility = Visibility.Collapsed;
            lblSitesCaption.Visibility = Visibility.Hidden;
            cmbSites.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows every region that CollapseRegions hid, plus the InstallActions panel. The "_Next"
        /// branch then hides InstallActions again.
        /// </summary>
        private void UnCollapseRegions()
        {
            InstallActions.Visibility = Visibility.Visible;
            lblSitesCaption.Visibility = Visibility.Visible;
            cmbSites.Visibility = Visibility.Visible;
            prgInstallProgress.Visibility = Visibility.Visible;
            lblInstallStatus.Visibility = Visibility.Visible;
            lblSitesCaption.Visibility = Visibility.Visible;
            cmbSites.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Works as a small state machine keyed on the button caption. For example, the first click
        /// while it reads "_Pre-Check" ends with the caption "_Next". The second click shows the
        /// action panel and sets "_Go", and the third click starts the worker.
        /// </summary>
        private void btnStartInstall_Click(object sender, RoutedEventArgs e)
        {
            // The caption comparisons include the access-key underscore, so a caption change in
            // XAML must be matched here.
            if (((Button)sender).Content.ToString().Equals("_Pre-Check"))
            {
                ((Button)sender).IsEnabled = false;
                UpdateProgessStatus("Checking your SharePoint access rights...");
                // Every step below talks to SharePoint on the UI thread, so the window is
                // unresponsive until the pre-check ends.
                if (CheckUserAccessRights())
                {
                    UpdateProgessStatus("You have sufficient rights to install.");
                    UpdateProgessStatus("Reading all WSPs...");
                    GetAllConfigFilesFromWsp();
                    UpdateProgessStatus("Finished reading WSPs...");
                    // Both lists point at the same collection, so an action chosen in one row is
                    // exactly what PerformInstallActions later reads.
                    lstFeatures.DataContext = LocatedSolutions;
                    lstInstallActions.DataContext = LocatedSolutions;
                    UpdateProgessStatus("Getting available sites on the server...");
                    FillSitesCombo();
                    // Index 0 becomes the default install target that GetComboboxItemCaption reads
                    // during install.
                    cmbSites.SelectedIndex = 0;
                    UpdateProgessStatus("Ready to perform install actions.");
                    ((Button)sender).Content = "_Next";
                    ((Button)sender).IsEnabled = true;

                }
                else
                {
                    // The button stays disabled in this branch, so a user without farm admin
                    // rights cannot reach the install step.
                    UpdateProgessStatus("You are not allowed to install solutions on this server.");
                    ((Button)sender).Content = "_Next";
                    ((Button)sender).IsEnabled = false;
                }
            }
            else if (((Button)sender).Content.ToString().Equals("_Next"))
            {
                UnCollapseRegions();
                // UnCollapseRegions made InstallActions visible. It is hidden again here so only
                // the choose-action panel and the site picker remain.
                InstallActions.Visibility = Visibility.Hidden;
                InstallActionsChooseAction.Visibility = Visibility.Visible;
                ((Button)sender).Content = "_Go";
            }
            else if (((Button)sender).Content.ToString().Equals("_Go"))
            {
                UpdateProgessStatus("Performing install actions...");
                // The install runs off the UI thread so SharePoint and IIS calls do not freeze the
                // window. DoWork therefore cannot touch controls directly.
                var worker = new BackgroundWorker();
                worker.DoWork += worker_DoWork;
                worker.RunWorkerCompleted += worker_RunWorkerCompleted;
                // Disabling the site combo and action panel freezes the choices while the worker
                // reads them through the dispatcher.
                cmbSites.IsEnabled = false;
                InstallActionsChooseAction.IsEnabled = false;
                ((Button)sender).IsEnabled = false;
                worker.RunWorkerAsync();
                
            }
        }

        /// <summary>
        /// This runs on the UI thread because the worker was created there. The Dispatcher.Invoke
        /// calls here therefore run synchronously. The application shuts down after the worker
        /// finishes, once it has reported success or the error that ended the install actions.
        /// </summary>
        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
           
            // An exception thrown by an install or remove step arrives here as e.Error.
            var result = e.Error == null ? "Installation performed successfully." : "Installation failed: " + e.Error.Message;
            // UpdateProgessStatus sleeps two seconds, so the final message is on screen before the
            // message box appears.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<string>(UpdateProgessStatus), result);
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<bool>(UpdateProgressBarProperty), false);
            MessageBox.Show(result);
            Application.Current.Shutdown();

           
        }

        /// <summary>
        /// Runs on a thread-pool thread. Each status or progress-bar change is marshalled to the UI
        /// thread with a synchronous Invoke, which waits for the call to finish.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<string>(UpdateProgessStatus), "Installation is starting...");
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<bool>(UpdateProgressBarProperty), true);
            // Solutions are processed in list order, and the run stops at the first install or
            // remove step that throws.
            PerformInstallActions();
           
        }

        private void UpdateProgressBarProperty(bool value)
        {
            // Indeterminate mode shows a busy animation without a percentage, since the install
            // steps report no measurable progress.
            prgInstallProgress.IsIndeterminate = value;
        }

        /// <summary>
        /// Must run on the UI thread because it sets a control's content. The worker always reaches
        /// it through Dispatcher.Invoke.
        /// </summary>
        private void UpdateProgessStatus(string p)
        {
            lblStatusText.Content = p;
            // Every status message holds the calling thread for two seconds, so it stays readable.
            // A run that posts five messages spends ten seconds here, and while the UI thread
            // sleeps the waiting worker is paused as well.
            System.Threading.Thread.Sleep(2000);
        }

        private bool CheckForUpdate()
        {
            // Always returns false.
            return false;
        }

        private void UpdateInstallOptions()
        {

        }

        #endregion

        #region Install Logic

        /// <summary>
        /// Gathers the IDs of all farm solutions and of the user solutions in every site
        /// collection. GetAllConfigFilesFromWsp uses this list to mark packages as already
        /// installed.
        /// </summary>
        private static List<string> GetSolutionIDsInstalled()
        {
            // Starts empty, so if the SQL call fails an empty or partial list is returned rather
            // than null.
            var result = new List<string>();

            try
            {
                //get the id's from the farm solutions installed
                var localFarm = SPFarm.Local;
                // IDs use Guid's default string form, lowercase with hyphens and no braces.
                // Manifest IDs are matched against that exact text.
                result = localFarm.Solutions.Select(solution => solution.Id.ToString()).ToList();
                //get all user solutions
                var webApps = GetAllSitesOnFarm();

                // A solution present in several site collections adds its ID more than once. That
                // only affects list size, not the Contains checks made on it.
                foreach (var webApp in webApps)
                {
                    // Each site collection is reopened from its URL and disposed by the using
                    // block once its solutions are read.
                    using (var oSite = new SPSite(webApp))
                    {
                        result.AddRange(from SPUserSolution s in oSite.Solutions select s.SolutionId.ToString());
                    }
                }
            }
            catch (SqlException ex)
            {
                MessageBox.Show(ex.Message + Environment.NewLine + "Please retry installation as Administrator.",
                                "SQL permission problem.");
                // Shutdown only requests the exit, so execution continues and the collected result
                // is still returned to the caller.
                Application.Current.Shutdown();
            }
            return result;
        }

        /// <summary>
        /// Fills the sites combo with the root site urls of all web applications.
        /// </summary>
        private void FillSitesCombo()
        {
            // Walks every web service's web applications and adds one combo item per site
            // collection root URL.
            var localFarm = SPFarm.Local;

            foreach (var service in localFarm.Services)
            {
                // Only SPWebService entries are inspected, since the web applications enumerated
                // below are reached through them.
                if (service is SPWebService)
                {
                    var webService = (SPWebService)service;
                    foreach (var webApplication in webService.WebApplications)
                    {
                        foreach (SPSite site in webApplication.Sites)
                        {
                            SPWeb rootWeb = site.RootWeb;
                            // The checks are case-sensitive. A path such as "/sites/Help" is
                            // skipped, but "/sites/help" is listed.
                            if (!rootWeb.Site.Url.Contains("Help") && !rootWeb.Site.Url.Contains("features"))
                            {
                                var oCombo = new ComboBoxItem { Content = rootWeb.Site.Url };
                                cmbSites.Items.Add(oCombo);
                            }
                            // Each SPSite yielded by the Sites enumeration is disposed once its
                            // URL has been read or added.
                            site.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// List all webapplications installed in the farm.
        /// </summary>
        /// <returns></returns>
        private static IEnumerable<string> GetAllSitesOnFarm()
        {
            // Collects the URL of every site collection in every web application, with none of the
            // filtering FillSitesCombo applies.
            var lst = new List<string>();
            var localFarm = SPFarm.Local;
            foreach (var service in localFarm.Services)
            {
                if (service is SPWebService)
                {
                    var webService = (SPWebService)service;
                    foreach (var webApplication in webService.WebApplications)
                    {
                        foreach (SPSite site in webApplication.Sites)
                        {
                            var rootWeb = site.RootWeb;
                            lst.Add(rootWeb.Site.Url);
                            // The URL string is copied into the list before the site is disposed,
                            // so the returned list does not depend on the SPSite objects.
                            site.Dispose();
                        }
                    }
                }
            }

            return lst;
        }

        /// <summary>
        /// Checks to see if the user has sufficient access.
        /// </summary>
        /// <returns></returns>
        private static bool CheckUserAccessRights()
        {
            var localFarm = SPFarm.Local;
            // Returns whether the current Windows account is a farm administrator.
            if (localFarm.CurrentUserIsAdministrator())
                return true;
            return false;
        }

        /// <summary>
        /// Locate all WSPs in the WSPS directory. Search each one for manifest.xml to get the solution ID and for feature.xml to get the features.
        /// </summary>
        private void GetAllConfigFilesFromWsp()
        {
            // CodeBase is a URI rather than a plain path, which is why the combined folder below
            // goes through Uri.LocalPath to give a file system path.
            var currentDirectory = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase);
            if (currentDirectory == null) return;
            var wspPath = new Uri(System.IO.Path.Combine(currentDirectory, "WSPS")).LocalPath;
            // Read once before the loop, so every manifest is compared with the same snapshot of
            // installed solutions.
            var solutionsInstalled = GetSolutionIDsInstalled();

            //List all wsps in wsps directory.
            var arrWsps = System.IO.Directory.GetFiles(wspPath);
            foreach (var wsp in arrWsps)
            {
                var fileName = System.IO.Path.GetFileName(wsp);
                if (System.IO.Path.GetExtension(fileName).ToUpper().Equals(".WSP"))
                {
                    // The entries from GetFiles are already full paths, and Path.Combine returns a
                    // rooted second argument unchanged, so fullPath equals wsp.
                    var fullPath = System.IO.Path.Combine(wspPath, wsp);
                    //wsp checking
                    var cabinetFile = new TCabinetFile(fullPath)
                        {
                            IgnoreInsidePath = true,
                            OutputDirectory = wspPath
                        };

                    // Entries are matched by bare name only. Each MANIFEST.XML creates one
                    // Solution, and each FEATURE.XML creates one Feature buffered in _featureData.
                    foreach (TFile file in cabinetFile)
                    {
                        if (file.Name.ToUpper().Equals("MANIFEST.XML"))
                        {
                            // A new Solution per manifest; it is kept only if it passes the
                            // product-version test below.
                            _currentSolution = new Solution();
                            XmlDocument xmlSolution = GetCurrentConfigXml(wspPath, cabinetFile, file);
                            if (xmlSolution.DocumentElement != null)
                                _currentSolution.SolutionID =
                                    xmlSolution.DocumentElement.Attributes["SolutionId"].Value;
                            // The comparison is an exact string match against
                            // GetSolutionIDsInstalled, so a differently cased or braced ID in the
                            // manifest counts as not installed.
                            _currentSolution.IsInstalledOnServer =
                                solutionsInstalled.Contains(_currentSolution.SolutionID);
                            // A manifest without the SharePointProductVersion attribute, or with
                            // any value other than exactly "14.0", is treated as not matching.
                            if (xmlSolution.DocumentElement != null)
                                _currentSolution.IsSharpoint14Solution =
                                    xmlSolution.DocumentElement.HasAttribute("SharePointProductVersion") &&
                                    xmlSolution.DocumentElement.Attributes["SharePointProductVersion"].Value.Equals(
                                        "14.0");
                            // Only matching solutions enter LocatedSolutions, so other packages
                            // never reach the UI or the install actions.
                            if (_currentSolution.IsSharpoint14Solution)
                            {
                                _currentSolution.FullPathToWsp = wsp;
                                LocatedSolutions.Add(_currentSolution);
                            }
                        }
                        if (file.Name.ToUpper().Equals("FEATURE.XML"))
                        {
                            // Features are buffered rather than attached immediately, because a
                            // FEATURE.XML entry may come before the package's MANIFEST.XML in the
                            // cabinet.
                            _currentFeature = new Feature();
                            XmlDocument xmlFeature = GetCurrentConfigXml(wspPath, cabinetFile, file);
                            if (xmlFeature.DocumentElement != null)
                            {
                                _currentFeature.FeatureID = xmlFeature.DocumentElement.Attributes["Id"].Value;
                                _currentFeature.FeatureTitle = xmlFeature.DocumentElement.Attributes["Title"].Value;
                                // Scope is compared case-insensitively. Any value other than Farm
                                // or Site leaves Scope as the Feature was constructed.
                                if (xmlFeature.DocumentElement.Attributes["Scope"].Value.ToUpper().Equals("FARM"))
                                    _currentFeature.Scope = FeatureScope.Farm;
                                else if (xmlFeature.DocumentElement.Attributes["Scope"].Value.ToUpper().Equals("SITE"))
                                    _currentFeature.Scope = FeatureScope.Site;
                            }
                            _featureData.Add(_currentFeature);
                        }
                    }

                    // Runs after the whole cabinet has been walked, so every buffered feature gets
                    // the manifest's SolutionID regardless of entry order. Clearing the buffer
                    // keeps one package's features out of the next.
                    _currentSolution.SolutionFeatures = new FeatureCollection<Feature>();
                    foreach (var f in _featureData)
                    {
                        f.SolutionID = _currentSolution.SolutionID;
                        _currentSolution.SolutionFeatures.Add(f);
                    }
                    _featureData.Clear();
                }
            }
        }

        /// <summary>
        /// Extracts one cabinet entry into wspPath, parses it, and deletes the extracted copy.
        /// </summary>
        private static XmlDocument GetCurrentConfigXml(string wspPath, TCabinetFile cabFile, TFile currentFile)
        {
            // The read path below is wspPath plus the entry's bare name, which relies on the
            // OutputDirectory and IgnoreInsidePath settings made on the cabinet.
            cabFile.Extract(currentFile.FullName);
            var manifestXml = new XmlDocument();
            // A null resolver stops the parser from fetching DTDs or external entities named in
            // the package XML.
            manifestXml.XmlResolver = null;
            manifestXml.LoadXml(File.ReadAllText(wspPath + "\\" +
                                                 currentFile.Name));
            // Deleting the copy right away leaves the spot free for the next entry with the same
            // name, such as another feature's FEATURE.XML.
            File.Delete(wspPath + "\\" + currentFile.Name);
            return manifestXml;
        }

        /// <summary>
        /// Maps the caption selected in a row's action combo onto the InstallAction of the Solution
        /// shown in that row.
        /// </summary>
        private void CheckInstallOptions(ComboBox box)
        {
            var firstItem = box.Items[0];
            // The Solution is found through the combo's visual parents. The combo must sit in a
            // ContentPresenter inside a GridViewRowPresenter whose DataContext is the row's
            // Solution, or the casts fail.
            Solution solution = ((GridViewRowPresenter)(((ContentPresenter)(box.TemplatedParent)).Parent)).DataContext as Solution;
            var combo = box.SelectedItem as ComboBoxItem;
            // Captions map one-to-one onto actions, with "Remove" becoming Uninstall. A caption
            // outside these five changes nothing.
            switch (combo.Content.ToString())
            {
                case "Update":
                    LocatedSolutions[LocatedSolutions.IndexOf(solution)].InstallActionToPerform = InstallAction.Update;
                    break;
                case "Repair":
                    LocatedSolutions[LocatedSolutions.IndexOf(solution)].InstallActionToPerform = InstallAction.Repair;
                    break;
                case "Remove":
                    LocatedSolutions[LocatedSolutions.IndexOf(solution)].InstallActionToPerform =
                        InstallAction.Uninstall;
                    break;
                case "Install":
                    LocatedSolutions[LocatedSolutions.IndexOf(solution)].InstallActionToPerform = InstallAction.Install;
                    break;
                case "Ignore":
                    LocatedSolutions[LocatedSolutions.IndexOf(solution)].InstallActionToPerform = InstallAction.Ignore;
                    break;
            }
        }

        /// <summary>
        /// Runs on the worker thread and reads the actions set by the combos. Only Install and
        /// Uninstall do work; Update, Repair and Ignore are passed over.
        /// </summary>
        private void PerformInstallActions()
        {
            foreach (var solution in LocatedSolutions)
            {
                switch (solution.InstallActionToPerform)
                {
                    case InstallAction.Install:
                        InstallSolution(solution);
                        // The message is posted after InstallSolution returns, so it appears only
                        // once that solution's install has finished.
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<string>(UpdateProgessStatus), "Installing marked solutions....");
                        break;
                    case InstallAction.Uninstall:
                        RemoveSolution(solution);
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<string>(UpdateProgessStatus), "Removing marked solutions....");
                        break;
                    case InstallAction.Update:
                        break;
                    case InstallAction.Repair:
                        break;
                    case InstallAction.Ignore:
                        break;
                }

            }
        }

        /// <summary>
        /// Lets Dispatcher.Invoke hand a string back from the UI thread, since the worker cannot
        /// read cmbSites itself.
        /// </summary>
        private delegate string GetItemString();

        /// <summary>
        /// Must run on the UI thread. It assumes the selected item is a ComboBoxItem, which is how
        /// FillSitesCombo builds every item.
        /// </summary>
        private string GetComboboxItemCaption()
        {
            return ((ComboBoxItem)this.cmbSites.SelectedItem).Content.ToString();
        }

        /// <summary>
        /// Adds the package to the farm, deploys it to the selected site's web application with
        /// that application pool stopped, and activates the solution's features. Site-scoped
        /// features also cause the package to be uploaded and activated as a user solution once.
        /// </summary>
        private void InstallSolution(Solution solutionToModify)
        {
            // Ensures the gallery upload and user-solution activation happen at most once per
            // call, even when the solution has several site-scoped features.
            var bAddedUserSolutionToSite = false;
            var farm = SPFarm.Local;

            // Posts the same message once per feature, and each post costs two seconds in
            // UpdateProgessStatus.
            foreach (Feature feature in solutionToModify.SolutionFeatures)
            {
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<string>(UpdateProgessStatus), "WSP contains user solutions.");
            }

            var spSolution = farm.Solutions.Add(solutionToModify.FullPathToWsp);
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<string>(UpdateProgessStatus),
                                   string.Format("Installing Solution ID:{0}, in WSP:{1}", solutionToModify.SolutionID,
                                                 System.IO.Path.GetFileName(solutionToModify.FullPathToWsp)));

            // The selected site URL is fetched from the UI thread, and the web application that
            // contains it becomes the only deployment target.
            var sCaption = this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new GetItemString(GetComboboxItemCaption)) as string;
            var webApp = SPWebApplication.Lookup(new Uri(sCaption));
            collWebApps = new Collection<SPWebApplication>() { webApp };
            if (collWebApps != null)
            {
                foreach (var webApplication in collWebApps)
                {
                    // The pool is stopped only when SharePoint reports it Online, so the deploy
                    // does not run against a live worker process.
                    if (webApplication.ApplicationPool.Status == SPObjectStatus.Online)
                    {
                        IisApplicationPoolManager.StopIisApplicationPool(webApplication.ApplicationPool.Name);
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<string>(UpdateProgessStatus), "Stopping application pool...");
                    }
                }
                // DeployLocal's first argument follows whether the package contains a GAC
                // assembly. The final true is passed the same way in both branches.
                if (spSolution.ContainsGlobalAssembly)
                {
                    spSolution.DeployLocal(true, collWebApps, true);
                    spSolution.Provision();
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<string>(UpdateProgessStatus), "Solution was deployed to GAC...");

                }
                else
                {
                    spSolution.DeployLocal(false, collWebApps, true);
                    this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<string>(UpdateProgessStatus), "Solution was deployed to bin.");
                    spSolution.Provision();
                }

                // The ID comparison uses the Guid's default string form, so only a located
                // solution whose manifest ID is written that way gets its features activated.
                foreach (var localSolution in LocatedSolutions)
                {

                    if (localSolution.SolutionID == spSolution.Id.ToString())
                    {
                        foreach (var feature in localSolution.SolutionFeatures)
                        {
                            if (feature.Scope == FeatureScope.Site)
                            {
                                foreach (var webApplication in collWebApps)
                                {
                                    // Activates the feature with force on every site collection in
                                    // the web application, not just the selected one. Each SPSite
                                    // from the enumeration is disposed after use.
                                    foreach (SPSite spSite in webApplication.Sites)
                                    {
                                        spSite.Features.Add(new Guid(feature.FeatureID), true);
                                        spSite.Dispose();
                                    }

                                    // The selected site is read again through the dispatcher,
                                    // because this code still runs on the worker thread.
                                    var sCaption1 = this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new GetItemString(GetComboboxItemCaption)) as string;
                                    using (var site = new SPSite(sCaption1))
                                    {
                                        if (!bAddedUserSolutionToSite)
                                        {
                                            using (var spWeb = site.OpenWeb())
                                            {

                                                SPWeb spRootWeb = spWeb.Site.RootWeb;
                                                // The file's bytes and name go to the "Solution
                                                // Gallery" list. SaveWSPToLibrary itself opens the
                                                // site selected in the combo.
                                                SaveWSPToLibrary(File.ReadAllBytes(solutionToModify.FullPathToWsp), Path.GetFileName(solutionToModify.FullPathToWsp), ".wsp", "Solution Gallery", spRootWeb.Url);
                                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<string>(UpdateProgessStatus), "Uploading solution to site...");
                                                bAddedUserSolutionToSite = true;
                                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<string>(UpdateProgessStatus), "Activating user solution...");
                                                var solutionGallery = spRootWeb.Site.GetCatalog(SPListTemplateType.SolutionCatalog);
                                                // The gallery item is found by file name, e.g.
                                                // "Pack.wsp". Its list item ID is what Solutions.Add
                                                // needs to activate the user solution.
                                                foreach (SPListItem item in solutionGallery.Items)
                                                {
                                                    if (item.File.Name.Equals(Path.GetFileName(solutionToModify.FullPathToWsp)))
                                                    {
                                                        var spUserSolution = spRootWeb.Site.Solutions.Add(item.ID);
                                                        EnsureSiteCollectionFeaturesActivated(spUserSolution, site);
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // Farm-scoped features are activated with force through the central
                            // administration service's feature collection.
                            if (feature.Scope == FeatureScope.Farm)
                            {
                                SPWebService.AdministrationService.Features.Add(new Guid(feature.FeatureID), true);
                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<string>(UpdateProgessStatus), "Adding solution to farm...");
                            }
                        }
                    }
                }
                // Restarts the pools of the web applications stopped earlier, depending on the
                // status code the IIS helper returns.
                foreach (var webApplication in collWebApps)
                {
                    if (IisApplicationPoolManager.CheckIisApplicationPoolStatus(webApplication.ApplicationPool.Name) == 3)
                    {
                        IisApplicationPoolManager.StartIisApplicationPool(webApplication.ApplicationPool.Name);
                        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<string>(UpdateProgessStatus), "Restarting application pool...");
                    }
                }
            }
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<string>(UpdateProgessStatus), "Solution installed successfully...");
        }

        /// <summary>
        /// Activates each site-scoped feature of the user solution that is marked ActivateOnDefault
        /// and not yet active on the site. A null lookup in site.Features means the feature is
        /// inactive.
        /// </summary>
        private static void EnsureSiteCollectionFeaturesActivated(SPUserSolution solution, SPSite site)
        {
            var features = GetFeatureDefinitionsInSolution(solution, site);
            foreach (var feature in features)
                if (feature.Scope == SPFeatureScope.Site && feature.ActivateOnDefault && site.Features[feature.Id] == null)
                    site.Features.Add(feature.Id, false, SPFeatureDefinitionScope.Site);
        }

        /// <summary>
        /// Filters the site's feature definitions to those whose SolutionId equals the user
        /// solution's ID. An empty list means nothing is activated.
        /// </summary>
        private static List<SPFeatureDefinition> GetFeatureDefinitionsInSolution(SPUserSolution solution, SPSite site)
        {
            var list = new List<SPFeatureDefinition>();
            foreach (var feature in site.FeatureDefinitions)
            {
                if (feature.SolutionId.Equals(solution.SolutionId))
                {
                    list.Add(feature);
                }
            }
            return list;
        }

        /// <summary>
        /// Uploads the package bytes into the named list of the site selected in the combo.
        /// </summary>
        private void SaveWSPToLibrary(byte[] wspData, string fileName, string fileExtension, string listname, string url)
        {

            var sCaption = this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new GetItemString(GetComboboxItemCaption)) as string;
            using (var site = new SPSite(sCaption))
            {
                using (SPWeb web = site.OpenWeb())
                {
                    var folderUrl = string.Empty;
                    // For a document library the upload goes into its root folder. Any other list
                    // name is used directly as a folder URL.
                    if (web.Lists[listname] is SPDocumentLibrary)
                    {
                        folderUrl = web.Lists[listname].RootFolder.Url;
                    }
                    else
                    {
                        folderUrl = listname;
                    }
                    SPFileCollection oFiles = web.GetFolder(folderUrl).Files;

                    // Builds the target from the encoded server-relative folder plus the raw file
                    // name, e.g. a folder URL followed by "/Pack.wsp".
                    var destFileName = SPEncode.UrlEncodeAsUrl(oFiles.Folder.ServerRelativeUrl) + "/" + fileName;
                    // The true argument overwrites an existing file of the same name, so repeated
                    // installs replace the stored package.
                    SPFile file = oFiles.Add(destFileName, wspData, true);
                    var item = file.Item;
                    // Adds a "Name" property carrying the file name, and item.Update saves it to
                    // the list item.
                    item.Properties.Add("Name", fileName);
                    item.Update();
                }
            }
        }

        /// <summary>
        /// Removes the solution from the farm store if it is there. Otherwise it removes the
        /// matching user solution, gallery file and site features from the first site collection
        /// that holds it. Returns false when neither is found.
        /// </summary>
        private bool RemoveSolution(Solution solutionToModify)
        {

            // Farm solutions are checked first, so an ID present in both places takes the farm
            // branch and no user solution is touched.
            var solution = GetFarmSolutionToModify(solutionToModify.SolutionID);
            if (solution == null)
            {
                var userSolution = GetSiteSolutionToModify(solutionToModify.SolutionID);
                if (userSolution != null)
                {
                    // Every site collection is searched in turn, and the first one holding the ID
                    // is cleaned and ends the method.
                    var sites = GetAllSitesOnFarm();
                    foreach (var site in sites)
                    {
                        using (var oSite = new SPSite(site))
                        {
                            foreach (SPUserSolution spUserSolution in oSite.Solutions)
                            {
                                var solGUID = spUserSolution.SolutionId;
                                // Compares the two Guids in the same string form, so only the
                                // exact solution found above matches.
                                if (solGUID.ToString().Equals(userSolution.SolutionId.ToString()))
                                {
                                    oSite.Solutions.Remove(spUserSolution);
                                    using (var webSite = oSite.OpenWeb())
                                    {
                                        var spWeb = webSite.Site.RootWeb;
                                        // A second pass removes any remaining user solution whose
                                        // name equals the package file name.
                                        foreach (SPUserSolution item in spWeb.Site.Solutions)
                                        {
                                            if (item.Name.Equals(Path.GetFileName(solutionToModify.FullPathToWsp)))
                                            {
                                                spWeb.Site.Solutions.Remove(item);
                                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                                       new Action<string>(UpdateProgessStatus),
                                                                       "Removing solution...");
                                            }
                                        }

                                        var solutionGallery =
                                            spWeb.Site.GetCatalog(SPListTemplateType.SolutionCatalog);
                                        // Deletes the package file from the site's solution
                                        // gallery. The loop breaks right after the deletion, so it
                                        // never keeps enumerating a collection that has just
                                        // changed.
                                        foreach (SPListItem item in solutionGallery.Items)
                                        {
                                            if (item.File.Name.Equals(Path.GetFileName(solutionToModify.FullPathToWsp)))
                                            {
                                                solutionGallery.Items.DeleteItemById(item.ID);
                                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                                       new Action<string>(UpdateProgessStatus),
                                                                       "Removing user solution...");
                                                break;
                                            }
                                        }
                                    }

                                    // The features are copied to a list first, because removing
                                    // entries while enumerating oSite.Features itself would break
                                    // the enumeration.
                                    foreach (SPFeature spFeature in oSite.Features.Cast<SPFeature>().ToList())
                                    {
                                        foreach (var feature in solutionToModify.SolutionFeatures)
                                        {
                                            // A feature is removed when its definition ID text
                                            // equals a FeatureID read from the package's
                                            // FEATURE.XML files.
                                            if (spFeature.DefinitionId.ToString().Equals(feature.FeatureID))
                                            {
                                                oSite.Features.Remove(spFeature.DefinitionId);
                                                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
                                                                       new Action<string>(UpdateProgessStatus),
                                                                       "Removing solution features...");
                                            }
                                        }
                                    }
                                    // Returns inside the loops, so other site collections that
                                    // also hold the solution are left unchanged.
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                SPSolutionCollection farmSolutions = SPFarm.Local.Solutions;
                // A deployed solution is retracted first, since only a retracted one can be deleted.
                if (solution.Deployed)
                    solution.RetractLocal();
                // The solution is looked up again by ID in the farm collection and deleted from
                // the farm store.
                farmSolutions[solution.Id].Delete();
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<string>(UpdateProgessStatus), "Farm solution deleted...");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the farm solution whose ID text equals solutionId, or null when the farm store
        /// has no match.
        /// </summary>
        private static SPSolution GetFarmSolutionToModify(string solutionId)
        {
            var localFarm = SPFarm.Local;
            var solutionIDs = localFarm.Solutions.Select(solution => solution.Id.ToString()).ToList();
            if (solutionIDs.Contains(solutionId))
            {
                // The Contains check above ensures at least one match, so First finds one here.
                var solution = from sol in SPFarm.Local.Solutions
                               where sol.Id.ToString().Equals(solutionId)
                               select sol;
                return solution.First();
            }

            return null;
        }

        /// <summary>
        /// Scans every site collection and returns the first user solution whose ID text equals
        /// solutionId, or null.
        /// </summary>
        private static SPUserSolution GetSiteSolutionToModify(string solutionId)
        {
            IEnumerable<string> sites = GetAllSitesOnFarm();
            foreach (var site in sites)
            {
                using (var spSite = new SPSite(site))
                {
                    foreach (SPUserSolution spUserSolution in spSite.Solutions)
                    {
                        var solGUID = spUserSolution.SolutionId;
                        if (solGUID.ToString().Equals(solutionId))
                        {
                            return spUserSolution;
                        }
                    }
                }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Records the new choice for this row as soon as the user changes the combo.
        /// </summary>
        private void cmbNotInstalledOnServer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var box = (ComboBox)sender;
            CheckInstallOptions(box);
        }

        /// <summary>
        /// Handling Loaded too records each row's initial selection, so a row the user never
        /// touches still gets an action.
        /// </summary>
        private void cmbNotInstalledOnServer_Loaded(object sender, RoutedEventArgs e)
        {

            var box = (ComboBox)sender;
            CheckInstallOptions(box);

        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link with the system's default handler, and marking the event handled
            // stops the window from trying to navigate itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
