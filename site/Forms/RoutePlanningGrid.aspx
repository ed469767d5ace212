<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<script runat="server">
    // The route that RoutePlanning.aspx worked out, as it left it in Session["dsRouteDetails"].
    protected void Page_Load(object sender, EventArgs e)
    {
        DataSet dsRouteDetails = Session["dsRouteDetails"] as DataSet;
        if (dsRouteDetails == null || Session["TripDetails"] == null)
        {
            lblTrip.Text = "No route has been planned in this session.";
            return;
        }
        string[] tripDetails = Session["TripDetails"].ToString().Split(',');
        lblTrip.Text = "Date " + tripDetails[0] + ", trip mode " + tripDetails[1];
        gvVehicles.DataSource = dsRouteDetails.Tables[1].DefaultView.ToTable(false, "VehicleId", "TripTime", "Distance", "TripCost", "VehicleStartTime");
        gvEmployees.DataSource = dsRouteDetails.Tables[2].DefaultView.ToTable(false, "VehicleId", "EmployeeId", "SequenceNo", "EmpDistance", "PickupTime");
        gvTotals.DataSource = dsRouteDetails.Tables[3].DefaultView.ToTable(false, "TotalDistance", "TotalCost");
        DataBind();
    }
</script>
<html>
<head><title>Route Planning</title></head>
<body>
    <form id="form1" runat="server">
        <h3><asp:Label ID="lblTrip" runat="server" /></h3>
        <asp:GridView ID="gvVehicles" runat="server" />
        <br />
        <asp:GridView ID="gvEmployees" runat="server" />
        <br />
        <asp:GridView ID="gvTotals" runat="server" />
        <a href="RoutePlanning.aspx">Route planning</a>
    </form>
</body>
</html>
