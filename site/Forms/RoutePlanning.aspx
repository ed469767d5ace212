<%@ Page Language="C#" Inherits="Forms_RoutePlanning1" %>
<html>
<head>
    <title>Route Planning</title>
    <script type="text/javascript">
        var map, routes = [];

        function init() {
            map = new GMap2(document.getElementById("map"));
            map.setCenter(new GLatLng(12.97, 77.59), 11);
        }

        // str: one group a vehicle, split by '|'; each stop "VehicleId,Latitude,Longitude#", the
        // vehicle's start point first. Each vehicle's stops are ordered nearest first and routed.
        function ConstructList(str) {
            var groups = str.split("|"), pending = groups.length;
            routes = [];
            for (var g = 0; g < groups.length; g++) {
                var stops = [], fields = groups[g].split("#");
                for (var i = 0; i < fields.length - 1; i++) {
                    var f = fields[i].split(",");
                    stops.push({ text: fields[i], waypoint: f[1] + "," + f[2], point: new GLatLng(parseFloat(f[1]), parseFloat(f[2])) });
                }
                var ordered = [stops.shift()];
                while (stops.length > 0) {
                    var last = ordered[ordered.length - 1].point, nearest = 0;
                    for (var k = 1; k < stops.length; k++)
                        if (stops[k].point.distanceFrom(last) < stops[nearest].point.distanceFrom(last)) nearest = k;
                    ordered.push(stops.splice(nearest, 1)[0]);
                }
                var route = { vehicleId: fields[0].split(",")[0], stops: ordered, directions: new GDirections(map) };
                routes.push(route);
                GEvent.addListener(route.directions, "load", function () { if (--pending == 0) SendSequence(); });
                GEvent.addListener(route.directions, "error", function () { if (--pending == 0) SendSequence(); });
                route.directions.loadFromWaypoints(ordered.map(function (s) { return s.waypoint; }));
            }
        }

        // Sends each stop in its new order as "VehicleId,Latitude,Longitude,Distance", Distance
        // being the km of the leg that reaches it (0 on a route that failed).
        function SendSequence() {
            var groups = [];
            for (var r = 0; r < routes.length; r++) {
                var d = routes[r].directions, ok = d.getNumRoutes() > 0, stops = [];
                for (var i = 0; i < routes[r].stops.length; i++)
                    stops.push(routes[r].stops[i].text + "," + (i > 0 && ok ? d.getRoute(i - 1).getDistance().meters / 1000 : 0));
                groups.push(stops.join("#"));
            }
            CallServer(groups.join("|"), "");
        }

        function ReceiveServerData(result) {
            var distance = "", invalid = "";
            for (var r = 0; r < routes.length; r++) {
                var d = routes[r].directions;
                if (d.getNumRoutes() > 0) distance += d.getDuration().html + "," + d.getDistance().html + "#";
                else invalid += routes[r].vehicleId + ",";
            }
            document.getElementById("hdnDistance").value = distance;
            document.getElementById("hdnInValidVeh").value = invalid;
            document.getElementById("btnDistance").click();
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        Date <asp:TextBox ID="txtDate" runat="server" />
        Shift in <asp:DropDownList ID="ddlShiftinTime" runat="server" />
        <asp:DropDownList ID="ddlShiftinTimeMinutes" runat="server">
            <asp:ListItem>00</asp:ListItem><asp:ListItem>15</asp:ListItem><asp:ListItem>30</asp:ListItem><asp:ListItem>45</asp:ListItem>
        </asp:DropDownList>
        Shift out <asp:DropDownList ID="ddlShiftOutTime" runat="server" />
        <asp:DropDownList ID="ddlShiftOutTimeMinutes" runat="server">
            <asp:ListItem>00</asp:ListItem><asp:ListItem>15</asp:ListItem><asp:ListItem>30</asp:ListItem><asp:ListItem>45</asp:ListItem>
        </asp:DropDownList>
        Trip mode <asp:DropDownList ID="ddlTripMode" runat="server">
            <asp:ListItem Value="">Select</asp:ListItem><asp:ListItem>Pickup</asp:ListItem><asp:ListItem>Drop</asp:ListItem>
        </asp:DropDownList>
        <asp:Button ID="btnGenerateEmployeeList" runat="server" Text="Generate Employee List" OnClick="btnGenerateEmployeeList_Click" />
        <asp:Button ID="btnGetRouteOptimization" runat="server" Text="Get Route Optimization" OnClick="btnGetRouteOptimization_Click" />
        <asp:Button ID="btnDistance" runat="server" Text="Distance" OnClick="btnDistance_Click" style="display:none" />
        <asp:Label ID="lblProgressStatus" runat="server" />
        <asp:Label ID="lblProgressStatus1" runat="server" />
        <asp:Label ID="lblDistance" runat="server" />
        <asp:HiddenField ID="hdnDistance" runat="server" />
        <asp:HiddenField ID="hdnInValidVeh" runat="server" />
        <asp:HiddenField ID="hdnLogout" runat="server" />
        <asp:Panel ID="pnlEmployeeDetails" runat="server">
            <asp:GridView ID="gvEmpDetails" runat="server" />
        </asp:Panel>
        <div id="map" style="width: 700px; height: 400px"></div>
    </form>
</body>
</html>
