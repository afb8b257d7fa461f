<%@ Page Language="C#" EnableEventValidation="false" %>
<%@ Register Assembly="calnoNo" Namespace="calnoNo.valdevikDocInhalatorWebPartSandboxed" TagPrefix="scan" %>
<%-- Example host page: does SharePoint's part for the web part, no more. --%>
<script runat="server">
    // A SharePoint zone renders a part's contents; Mono's WebPart cannot render its own tag, and its
    // Part keeps the controls added through base.Controls apart from the others.
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        Zone.SetRenderMethodDelegate((writer, zone) =>
        {
            foreach (Control child in ((Control)ScanPart).Controls.Cast<Control>().Union(ScanPart.Controls.Cast<Control>()))
                child.RenderControl(writer);
        });
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server"><title>Document scanning</title></head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <asp:PlaceHolder ID="Zone" runat="server"><scan:valdevikDocInhalatorWebPartSandboxed ID="ScanPart" runat="server" /></asp:PlaceHolder>
    </form>
</body>
</html>
