<%@ Application Language="C#" %>
<script runat="server">
    // The farm's part: activating the feature registers the web part's proxy operations.
    void Application_Start(object sender, EventArgs e)
    {
        new DeploymentProject.Features.Feature1.Feature1EventReceiver().FeatureActivated(null);
    }
</script>
