/*
 * Lets a user pick a scanner, scan a page and store the result in a document library of the
 * current site, all inside an UpdatePanel that the scan button posts back asynchronously. The
 * button's text carries the state between postbacks. While it reads "Select Scanner", a click asks
 * a registered proxy operation for scanner names, fills the scanner and library lists and switches
 * the text to "Scan Image". After that, a click builds ScannerSettings from the form, has the
 * proxy scan, and passes the returned bytes to an image or a PDF save path. Each save path writes
 * into the chosen library, overwriting any file with the same name, points the edit link at the
 * new item's edit form and reports to StatusLabel.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using synoVik;
using valdevikImage2Pdf;
using calnoNo;
using Microsoft.SharePoint.UserCode;


namespace calnoNo.valdevikDocInhalatorWebPartSandboxed
{
    [ToolboxItemAttribute(false)]
    public partial class valdevikDocInhalatorWebPartSandboxed : WebPart
    {
        /// <summary>
        /// Site-relative path, appended to the root web URL in CreateChildControls to form the
        /// script tag's src.
        /// </summary>
        private const string jsScriptURL = @"/_catalogs/masterpage/jsFunctions.js";
        protected override void OnInit(EventArgs e) {
            // always call base.OnInit
            base.OnInit(e);
            // very important. This needs to be in your OnInit so the child controls have proper ids
            //  (and are available at all during postback)
            this.EnsureScriptManager();

            InitializeControl();
            // Sets the initial state text that ScanButton_Click tests. On postbacks, view state
            // loaded after Init replaces it with the last text shown, so the button stays in "Scan
            // Image" mode once scanners were found.
            this.ScanButton.Text = "Select Scanner";

        }

        #region JScriptHandling
        protected override void CreateChildControls() {
            base.CreateChildControls();

            HtmlGenericControl htmlControl = new HtmlGenericControl("script");
            // The edit link built after a save calls ShowDialog in the browser. This tag, resolved
            // against the root web rather than the current web, is the only script this part adds.
            htmlControl.Attributes.Add("src", Microsoft.SharePoint.SPContext.Current.Site.RootWeb.Url + jsScriptURL);
            base.Controls.Add(htmlControl);
        }
        #endregion
        #region ScriptManager Resolution....
        /// <summary>
        /// The UpdatePanel built in InitializeControl needs a ScriptManager on the page. One is
        /// created only when the page has none, and only if a form exists to hold it.
        /// </summary>
        private void EnsureScriptManager() {
            ScriptManager _CurrentScriptManager = ScriptManager.GetCurrent(Page);
            if (_CurrentScriptManager == null) {
                _CurrentScriptManager = new ScriptManager();
                _CurrentScriptManager.EnablePartialRendering = true;
                // In seconds, so an asynchronous postback that waits on a scan may run up to 1500
                // seconds before the client gives up.
                _CurrentScriptManager.AsyncPostBackTimeout = 1500;
                if (Page.Form != null)
                    Page.Form.Controls.AddAt(0, _CurrentScriptManager);
            }

        }
        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {
        }

        FileSystemHelpers _FileSystemFuncitons = new FileSystemHelpers();

        protected void ScanButton_Click(object sender, EventArgs e)
        {
            // Only the two exact texts are handled; any other button text makes the click do
            // nothing.
            if (this.ScanButton.Text == "Select Scanner") {
                EnlistScanners();

            }
            else if (this.ScanButton.Text == "Scan Image") {

                ScannerSettings scanSettings = new ScannerSettings();
                scanSettings.ColorMode = this.DropDownColorMode.SelectedValue;
                // Resolution falls back to 75 when the box is empty or fails IsNumeric. Otherwise
                // the same number is used for both axes: "300" gives ResParamX = ResParamY = 300.
                if (this.txtDPI.Text == String.Empty) {
                    scanSettings.ResParamX = 75;
                    scanSettings.ResParamY = 75;
                }
                else if (this.txtDPI.Text.IsNumeric()) {
                    scanSettings.ResParamX = Convert.ToInt32(this.txtDPI.Text);
                    scanSettings.ResParamY = Convert.ToInt32(this.txtDPI.Text);
                }
                else {
                    scanSettings.ResParamX = 75;
                    scanSettings.ResParamY = 75;
                }
                scanSettings.ImageFormat = GetWIAFileFormat(this.DropDownImageType.SelectedValue);
                scanSettings.PreferedColorMode = synoVik.valdevikWIAFlatbedScan.GetColorMode(this.DropDownColorMode.SelectedValue);
                ScanImage(this.txtFileName.Text, scanSettings);
            }
        }

        /// <summary>
        /// Maps a media type value to a WIA format ID, ignoring case, so ".jpeg" becomes ".JPEG"
        /// and selects the JPEG format. ".pdf" maps to TIFF because the PDF is built later from a
        /// TIFF scan. An unmatched value returns an empty string.
        /// </summary>
        private string GetWIAFileFormat(string extensionShortcut)
        {
            string returnVal = String.Empty;
            switch (extensionShortcut.ToUpper()) {
                case ".BMP":
                    returnVal = WIA.FormatID.wiaFormatBMP;
                    break;
                case ".PNG":
                    returnVal = WIA.FormatID.wiaFormatPNG;
                    break;
                case ".GIF":
                    returnVal = WIA.FormatID.wiaFormatGIF;
                    break;
                case ".JPEG":
                    returnVal = WIA.FormatID.wiaFormatJPEG;
                    break;
                case ".TIFF":
                    returnVal = WIA.FormatID.wiaFormatTIFF;
                    break;
                case ".PDF":
                    returnVal = WIA.FormatID.wiaFormatTIFF; // as a base for the conversion we use TIFF
                    break;
            }
            return returnVal;
        }

        public void EnumerateListsInSite()
        {
            // Titles compared with case-sensitive Equals, so only an exact title match is skipped.
            string[] avoidTheseLibraries = { "fpdatasources",  //datasources, FrontPage site
                                               "List Template Gallery", //system library
                                               "Master Page Gallery", //system library
                                               "Site Pages", //system library
                                               "Solution Gallery", //system library
                                               "Style Library", //system library
                                               "Theme Gallery", //system library
                                               "Web Part Gallery", //system library
                                               "Converted Forms", //system library
                                               "Customized Reports", //system library
                                               "Form Templates", //system library
                                               "Reporting Templates", //system library
                                               "wfpub"
            };
            // The context's web belongs to SharePoint for the whole request, so it is not disposed here.
            SPWeb web = SPContext.Current.Web;
            {
                foreach (SPList list in web.Lists) {
                    // Either test admits a list, so a list whose template is DocumentLibrary is
                    // included even when it is not typed as SPDocumentLibrary.
                    if (list is SPDocumentLibrary || list.BaseTemplate == SPListTemplateType.DocumentLibrary) {
                        if (!Array.Exists(avoidTheseLibraries, e => e.Equals(list.Title))) {
                            // The title is both text and value of the item, which is what the save
                            // methods read back through SelectedItem.Text and SelectedValue.
                            this.ListDropdown.Items.Add(list.Title);

                        }
                    }
                }

            }

        }

        public void EnlistScanners()
        {
            try {

                this.StatusLabel.Text = "Searching for scanners...";

                // The proxy operation is named by assembly and type strings, with an empty
                // argument object, and its result must be an ArrayList of strings for the cast
                // here and the loop in FillScannersDropDown. Any failure, including a bad cast,
                // ends up as the status text.
                ArrayList scanners = (ArrayList)SPUtility.ExecuteRegisteredProxyOperation("syviLio, Version=1.0.0.0, Culture=neutral, PublicKeyToken=0444acbbd0e19b4f",
                            "jalnoDex.Proxy.EnumerateScanners",
                            new jalnoDex.Proxy.ScannerEnumArgs());
                FillScannersDropDown(this.DropDownList1, this.ListDropdown, scanners, this.StatusLabel, this.ScanButton);
            }
            catch (Exception ex) {
                this.StatusLabel.Text = ex.Message;
            }

        }

        private void FillScannersDropDown(DropDownList dropDown, DropDownList libraryDropDown, ArrayList scanners, Label statusLabel, Button scanButton)
        {
            // With 2 scanners this shows "Found 2 Scanners." and switches the button to scan mode.
            // With none, both lists are hidden and the button stays in "Select Scanner" mode, so
            // the next click searches again.
            if (scanners.Count > 0) {
                dropDown.Visible = true;
                // Cleared first so a repeated search does not pile up duplicate scanner names.
                dropDown.Items.Clear();

                foreach (String scanner in scanners) {
                    dropDown.Items.Add(scanner);
                }
                statusLabel.Text = string.Format("Found {0} Scanners.", scanners.Count);
                scanButton.Text = "Scan Image";

                libraryDropDown.Visible = true;
                this.EnumerateListsInSite();
            }
            else {
                dropDown.Visible = false;
                libraryDropDown.Visible = false;
                statusLabel.Text = "No Scanners could be found. Please check your configurations";
            }
        }

        public void ScanImage(String fileName, ScannerSettings scanSettings) {
            bool pdfConversion = false;
            // Read from the drop-down again rather than from scanSettings, so the PDF decision
            // follows the selected media type.
            if (this.DropDownImageType.SelectedValue.ToUpper() == ".PDF") {
                scanSettings.ImageFormat = WIA.FormatID.wiaFormatTIFF; // base image will be TIFF again for later conversion
                pdfConversion = true;
            }

            // Only ResParamX goes to the proxy as the resolution, and the color mode is passed as
            // the raw drop-down value. The result is the encoded image bytes in
            // scanSettings.ImageFormat.
            byte[] ByteArrayImage = (byte[])SPUtility.ExecuteRegisteredProxyOperation("syviLio, Version=1.0.0.0, Culture=neutral, PublicKeyToken=0444acbbd0e19b4f",
                            "jalnoDex.Proxy.ScanOperation",
                            new jalnoDex.Proxy.ScannerArgs(scanSettings.ImageFormat, this.DropDownList1.SelectedValue, scanSettings.ResParamX, this.DropDownColorMode.SelectedValue));
            if (!pdfConversion) {
                SaveImageToLibrary(ByteArrayImage, this.ListDropdown, fileName, this.DropDownImageType.SelectedValue);
            }
            else {
                SavePdfToLibrary(ByteArrayImage, this.ListDropdown, fileName, ".pdf");
            }

        }

        private void SaveImageToLibrary(byte[] ImageData, DropDownList libraryDropDown, String fileName, String fileExtension)
        {
            SPWeb web = SPContext.Current.Web;
            {
                string Files;
                // Items come from EnumerateListsInSite, so the selected text is a list title used
                // as the indexer key. For a document library the folder is its root folder URL,
                // otherwise the selected value is used as the folder path.
                if (web.Lists[libraryDropDown.SelectedItem.Text] is SPDocumentLibrary) {
                    Files = web.Lists[libraryDropDown.SelectedItem.Text].RootFolder.Url;
                }
                else {
                    Files = libraryDropDown.SelectedValue;
                } // else

                System.Drawing.Image inputImage;
                BitmapConversions BmpOperator = new BitmapConversions();

                // The user's text is sanitized before use, and the extension is appended
                // afterwards. With folder "/Docs", name "scan1" and extension ".png", the path is
                // the encoded form of "/Docs/scan1.png".
                fileName = _FileSystemFuncitons.ConvertToValidSharePointFileName(fileName);

                SPFileCollection filesCollection = web.GetFolder(Files).Files;
                string serverPath = SPEncode.UrlEncodeAsUrl(filesCollection.Folder.ServerRelativeUrl) + "/" + fileName + fileExtension;

                // The bytes are decoded, converted and re-encoded in the decoded image's own
                // RawFormat, so the saved file keeps its scan format. Both bitmaps are disposed
                // once the new bytes exist.
                if (this.DropDownColorMode.SelectedValue.Contains("gs"))
                {

                    inputImage = BmpOperator.ByteArrayToImage(ImageData);
                    Bitmap OutputImage = BmpOperator.ConvertToGrayscale((Bitmap)inputImage);
                    ImageData = BmpOperator.ImageToByteArray(OutputImage, inputImage.RawFormat);
                    OutputImage.Dispose();
                    inputImage.Dispose();
                }

                // The true argument overwrites an existing file at the same path instead of
                // failing.
                SPFile addedFile = filesCollection.Add(serverPath, ImageData, true);
                SPListItem fileItem = addedFile.Item;
                fileItem.Update();
                // The link opens the library's EditForm.aspx for the new item ID through the
                // client-side ShowDialog call.
                this.editdocumentlink.NavigateUrl = ("javascript: ShowDialog('" + Microsoft.SharePoint.SPContext.Current.Site.RootWeb.Url + "/" + SPEncode.UrlEncodeAsUrl(web.Lists[libraryDropDown.SelectedItem.Text].RootFolder.Url) + "/Forms/EditForm.aspx?ID=" + addedFile.Item.ID.ToString() + "')");
                this.StatusLabel.Text = string.Format("Image saved to {0} list with filename {1}", libraryDropDown.SelectedItem.Text, fileName);
            }
        }

        private void SavePdfToLibrary(byte[] ImageData, DropDownList libraryDropDown, String fileName, String fileExtension)
        {
            SPWeb web = SPContext.Current.Web;
            {
                string Files;
                if (web.Lists[libraryDropDown.SelectedItem.Text] is SPDocumentLibrary) {
                    Files = web.Lists[libraryDropDown.SelectedItem.Text].RootFolder.Url;
                }
                else {
                    Files = libraryDropDown.SelectedValue;
                } // else

                System.Drawing.Image inputImage;
                Image2Pdf image2PdfOperator = new Image2Pdf();
                BitmapConversions BmpOperator = new BitmapConversions();

                fileName = _FileSystemFuncitons.ConvertToValidSharePointFileName(fileName);

                SPFileCollection filesCollection = web.GetFolder(Files).Files;
                // The extension here is always ".pdf", as passed by ScanImage, while the scan
                // bytes themselves are TIFF.
                string serverPath = SPEncode.UrlEncodeAsUrl(filesCollection.Folder.ServerRelativeUrl) + "/" + fileName + fileExtension;

                if (this.DropDownColorMode.SelectedValue.Contains("gs")) {
                    inputImage = BmpOperator.ByteArrayToImage(ImageData);
                    Bitmap OutputImage = BmpOperator.ConvertToGrayscale((Bitmap)inputImage);
                    ImageData = BmpOperator.ImageToByteArray(OutputImage, inputImage.RawFormat);
                    OutputImage.Dispose();
                    inputImage.Dispose();
                }
                // Any grayscale conversion is applied to the TIFF bytes first. The PDF is then
                // built from whichever bytes remain, and only the PDF is stored.
                byte[] pdfData = image2PdfOperator.CreatePdf(ImageData);
                SPFile addedFile = filesCollection.Add(serverPath, pdfData, true);
                SPListItem fileItem = addedFile.Item;
                fileItem.Update();
                this.editdocumentlink.NavigateUrl = ("javascript: ShowDialog('" + Microsoft.SharePoint.SPContext.Current.Site.RootWeb.Url + "/" + SPEncode.UrlEncodeAsUrl(web.Lists[libraryDropDown.SelectedItem.Text].RootFolder.Url) + "/Forms/EditForm.aspx?ID=" + addedFile.Item.ID.ToString() + "')");
                this.StatusLabel.Text = string.Format("Image saved to {0} list with filename {1}", libraryDropDown.SelectedItem.Text, fileName);
            }

        }
    }
}
