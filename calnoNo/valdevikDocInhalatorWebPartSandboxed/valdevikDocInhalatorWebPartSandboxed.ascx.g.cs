using System;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace calnoNo.valdevikDocInhalatorWebPartSandboxed
{
    public partial class valdevikDocInhalatorWebPartSandboxed
    {
        protected Label lblscanaction;
        protected Label lblselectScanner;
        protected Label lblScanDestination;
        protected Button ScanButton;
        protected DropDownList DropDownList1;
        protected DropDownList ListDropdown;
        protected Label lblScannerSettings;
        protected Label lblImageName;
        protected Label lblDPI;
        protected Label lblColorMode;
        protected Label lblImageType;
        protected TextBox txtFileName;
        protected TextBox txtDPI;
        protected DropDownList DropDownColorMode;
        protected TableCell TableCell1;
        protected DropDownList DropDownImageType;
        protected HyperLink editdocumentlink;
        protected Label StatusLabel;
        protected Table Table1;
        protected RangeValidator RangeValidator1;
        protected UpdatePanel UpdatePanel1;

        private void InitializeControl()
        {
            UpdatePanel1 = new UpdatePanel();
            UpdatePanel1.ContentTemplate = new CompiledTemplateBuilder(new BuildTemplateMethod(BuildPanelContent));
            UpdatePanel1.ID = "UpdatePanel1";
            UpdatePanel1.Triggers.Add(new AsyncPostBackTrigger { ControlID = "ScanButton", EventName = "Click" });

            this.Controls.Add(UpdatePanel1);
            this.Controls.Add(new LiteralControl("\r\n<p>\r\n    &nbsp;</p><p>\r\n    &nbsp;</p>"));

            this.Load += new EventHandler(Page_Load);
        }

        private void BuildPanelContent(Control container)
        {
            container.Controls.Add(new LiteralControl("\r\n        <br />\r\n        "));
            container.Controls.Add(BuildTable());
            container.Controls.Add(BuildRangeValidator());
            container.Controls.Add(new LiteralControl("<br />"));
        }

        private Table BuildTable()
        {
            Table1 = new Table();
            Table1.TemplateControl = this.TemplateControl;
            Table1.ApplyStyleSheetSkin(this.Page);
            Table1.ID = "Table1";
            Table1.Height = new Unit(32d, UnitType.Pixel);
            Table1.Width = new Unit(277d, UnitType.Pixel);
            Table1.BackColor = Color.FromArgb(33, 55, 76);

            lblscanaction = CreateLabel("lblscanaction", "Scan Action");
            lblselectScanner = CreateLabel("lblselectScanner", "Select Scanner(s)");
            lblScanDestination = CreateLabel("lblScanDestination", "Select Destination");
            Table1.Rows.Add(CreateRow(
                CreateCell(lblscanaction, 2),
                CreateCell(lblselectScanner, 0),
                CreateCell(lblScanDestination, 0)));

            ScanButton = new Button();
            ScanButton.ApplyStyleSheetSkin(this.Page);
            ScanButton.ID = "ScanButton";
            ScanButton.Text = "Select Scanner";
            ScanButton.Font.Names = CreateFontNames();
            ScanButton.Click += new EventHandler(ScanButton_Click);

            DropDownList1 = CreateDropDown("DropDownList1", false);
            ListDropdown = CreateDropDown("ListDropdown", false);
            Table1.Rows.Add(CreateRow(
                CreateCell(ScanButton, 2),
                CreateCell(DropDownList1, 0),
                CreateCell(ListDropdown, 0)));

            lblScannerSettings = CreateLabel("lblScannerSettings", "Scanner Settings");
            TableCell settingsCell = CreateCell(lblScannerSettings, 3);
            settingsCell.HorizontalAlign = HorizontalAlign.Center;
            Table1.Rows.Add(CreateRow(
                CreateCell(null, 0),
                settingsCell));

            lblImageName = CreateLabel("lblImageName", "Filename");
            lblDPI = CreateLabel("lblDPI", "DPI");
            lblColorMode = CreateLabel("lblColorMode", "Color Mode");
            lblImageType = CreateLabel("lblImageType", "Media Type");
            Table1.Rows.Add(CreateRow(
                CreateCell(lblImageName, 0),
                CreateCell(lblDPI, 0),
                CreateCell(lblColorMode, 0),
                CreateCell(lblImageType, 0)));

            txtFileName = new TextBox();
            txtFileName.ApplyStyleSheetSkin(this.Page);
            txtFileName.ID = "txtFileName";
            txtFileName.Text = "Enter Filename...";
            txtFileName.Font.Names = CreateFontNames();

            txtDPI = new TextBox();
            txtDPI.ApplyStyleSheetSkin(this.Page);
            txtDPI.ID = "txtDPI";
            txtDPI.Visible = true;
            txtDPI.Font.Names = CreateFontNames();
            txtDPI.Width = new Unit(40d, UnitType.Pixel);

            DropDownColorMode = CreateDropDown("DropDownColorMode", true);
            DropDownColorMode.Items.Add(new ListItem("Text", "text"));
            DropDownColorMode.Items.Add(new ListItem("Color", "color"));
            DropDownColorMode.Items.Add(new ListItem("Grayscale", "grayscale"));

            TableCell1 = new TableCell();
            TableCell1.ApplyStyleSheetSkin(this.Page);
            TableCell1.ID = "TableCell1";
            TableCell1.Controls.Add(DropDownColorMode);

            DropDownImageType = CreateDropDown("DropDownImageType", true);
            DropDownImageType.Items.Add(new ListItem("Adobe PDF *.pdf", ".pdf"));
            DropDownImageType.Items.Add(new ListItem("Windows Bitmap *.bmp", ".bmp"));
            DropDownImageType.Items.Add(new ListItem("Portable Network Graphics *.png", ".png"));
            DropDownImageType.Items.Add(new ListItem("JPEG *.jpg", ".jpeg"));
            DropDownImageType.Items.Add(new ListItem("TIFF *.tiff", ".tiff"));
            DropDownImageType.Items.Add(new ListItem("GIF *.gif", ".gif"));

            Table1.Rows.Add(CreateRow(
                CreateCell(txtFileName, 0),
                CreateCell(txtDPI, 0),
                TableCell1,
                CreateCell(DropDownImageType, 0),
                CreateCell(null, 0)));

            Table1.Rows.Add(CreateRow(
                CreateCell(null, 0),
                CreateCell(null, 0),
                CreateCell(null, 0),
                CreateCell(null, 0)));

            editdocumentlink = new HyperLink();
            editdocumentlink.ApplyStyleSheetSkin(this.Page);
            editdocumentlink.ID = "editdocumentlink";
            editdocumentlink.Text = "Edit recently scanned document...";
            editdocumentlink.ForeColor = Color.White;
            editdocumentlink.Font.Names = CreateFontNames();
            Table1.Rows.Add(CreateRow(CreateCell(editdocumentlink, 4)));

            StatusLabel = CreateLabel("StatusLabel", null);
            StatusLabel.Font.Size = FontUnit.XXSmall;
            Table1.Rows.Add(CreateRow(CreateCell(StatusLabel, 4)));

            return Table1;
        }

        private RangeValidator BuildRangeValidator()
        {
            RangeValidator1 = new RangeValidator();
            RangeValidator1.TemplateControl = this.TemplateControl;
            RangeValidator1.ApplyStyleSheetSkin(this.Page);
            RangeValidator1.ID = "RangeValidator1";
            RangeValidator1.ErrorMessage = "DPI must be beteween 75 and 4800 DPI.";
            RangeValidator1.ControlToValidate = "txtDPI";
            RangeValidator1.Type = ValidationDataType.Integer;
            RangeValidator1.MaximumValue = "4800";
            RangeValidator1.MinimumValue = "75";
            return RangeValidator1;
        }

        private static string[] CreateFontNames()
        {
            return new string[] { "Segoe UI", "Arial" };
        }

        private Label CreateLabel(string id, string text)
        {
            Label label = new Label();
            label.ApplyStyleSheetSkin(this.Page);
            label.ID = id;
            if (text != null)
                label.Text = text;
            label.ForeColor = Color.White;
            label.Font.Names = CreateFontNames();
            return label;
        }

        private DropDownList CreateDropDown(string id, bool visible)
        {
            DropDownList dropDown = new DropDownList();
            dropDown.ApplyStyleSheetSkin(this.Page);
            dropDown.ID = id;
            dropDown.Visible = visible;
            dropDown.Font.Names = CreateFontNames();
            return dropDown;
        }

        private TableCell CreateCell(Control content, int columnSpan)
        {
            TableCell cell = new TableCell();
            cell.ApplyStyleSheetSkin(this.Page);
            if (columnSpan > 0)
                cell.ColumnSpan = columnSpan;
            if (content != null)
                cell.Controls.Add(content);
            return cell;
        }

        private TableRow CreateRow(params TableCell[] cells)
        {
            TableRow row = new TableRow();
            row.ApplyStyleSheetSkin(this.Page);
            row.Cells.AddRange(cells);
            return row;
        }
    }
}
