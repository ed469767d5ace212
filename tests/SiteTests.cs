/*
 * Drives the running site over HTTP through Browser and uses MySqlConnector directly to prepare
 * and check database rows. Helpers build on each other: sign in, load the page for its view state,
 * post the shift form to list employees, post again to optimise, answer the resequencing callback,
 * post the distances, then follow the redirect to the grid page. Tests run one at a time because
 * they share a single site and database, and one of them changes an organisation's peak window and
 * then restores it.
 */
using MySqlConnector;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The site's jobs over HTTP against the site that test.sh starts, and the seed of db/transport.sql.
/// </summary>
public class SiteTests
{
    const string Page = "/Forms/RoutePlanning.aspx";
    const string Db = "Server=127.0.0.1;Database=transport;User ID=transport;Password=transport";
    // The seed's stops in an order other than theirs: each vehicle's start point, then its
    // employees, with the km of the leg that reaches each.
    const string Resequenced = "1,12.9716,77.5946,0#1,12.9166,77.6101,5.5#1,12.9279,77.6271,2.2#1,12.9352,77.6245,0.9"
        + "|2,12.9889,77.5741,0#2,13.0206,77.6479,8.1#2,13.0285,77.5895,6.4#2,13.0358,77.597,1.1";

    /// <summary>
    /// Builds the shift form's fields as name, value pairs with a fixed date and a shift out of
    /// 17:00, then appends the button or hidden fields the step needs.
    /// </summary>
    static string[] Shift(string shiftIn, string tripMode, params string[] more) =>
        new[] { "txtDate", "01/12/2026", "ddlShiftinTime", shiftIn, "ddlShiftinTimeMinutes", "00", "ddlShiftOutTime", "17",
            "ddlShiftOutTimeMinutes", "00", "ddlTripMode", tripMode }.Concat(more).ToArray();

    /// <summary>
    /// Loads the page before posting so that the post carries the page's view state and other
    /// hidden fields.
    /// </summary>
    static Browser EmployeeList(string user = "planner", string shiftIn = "08", string tripMode = "Pickup") =>
        Browser.SignedIn(user).Get(Page).Post(Page, Shift(shiftIn, tripMode, "btnGenerateEmployeeList", "Generate Employee List"));

    static Browser Optimized() =>
        EmployeeList().Post(Page, Shift("08", "Pickup", "btnGetRouteOptimization", "Get Route Optimization"));

    /// <summary>The whole round trip: optimisation, the resequencing callback, then the distances.</summary>
    static Browser Routed(string distances, string invalidVehicles)
    {
        // This is the page's client callback; its parameter is the Resequenced string, which lists
        // each vehicle's stops in reverse of the order the optimisation sent.
        var browser = Optimized().Post(Page, Shift("08", "Pickup", "__CALLBACKID", "__Page", "__CALLBACKPARAM", Resequenced));
        // Redirects are not followed, so this response carries the grid page only in its Location
        // header, which is checked next.
        browser.Post(Page, Shift("08", "Pickup", "btnDistance", "Distance", "hdnDistance", distances, "hdnInValidVeh", invalidVehicles));
        Assert.Equal("/Forms/RoutePlanningGrid.aspx", browser.Location);
        return browser.Get("/Forms/RoutePlanningGrid.aspx");
    }

    static object[] Query(string sql, params (string, object)[] parameters)
    {
        // A fresh connection serves each call. Statements that return no rows, such as DELETE or
        // UPDATE, give an empty array, so the same helper does both setup and reads.
        using var connection = new MySqlConnection(Db);
        connection.Open();
        using var command = new MySqlCommand(sql, connection);
        foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value);
        using var reader = command.ExecuteReader();
        var rows = new List<object>();
        while (reader.Read()) rows.Add(Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue).ToArray());
        return rows.ToArray();
    }

    static object[] Widget(string widgetId) =>
        Query("SELECT ColumnNo, OrderNo, Collapsed FROM Widgets WHERE UserId = 1 AND WidgetId = @Id", ("@Id", widgetId));

    [Fact]
    public void WidgetsStoresTheSignedInUsersLayout()
    {
        // Deleting first makes Assert.Single prove the page inserted exactly one row, whatever
        // earlier runs left behind.
        Query("DELETE FROM Widgets WHERE WidgetId = 'widget7'");
        Browser.SignedIn("planner").Get("/Forms/Widgets.aspx?column=column_2&order=3&collapsed=1&id=widget7");
        Assert.Equal(new object[] { 2, 3, 1 }, Assert.Single(Widget("widget7")));
    }

    [Fact]
    public void WidgetsReplacesTheLayoutOfTheSameWidget()
    {
        var browser = Browser.SignedIn("planner").Get("/Forms/Widgets.aspx?column=column_2&order=3&collapsed=1&id=widget8");
        browser.Get("/Forms/Widgets.aspx?column=column_1&order=5&collapsed=0&id=widget8");
        // No delete beforehand: a single row holding the second layout shows that the first was
        // replaced rather than added to.
        Assert.Equal(new object[] { 1, 5, 0 }, Assert.Single(Widget("widget8")));
    }

    [Fact]
    public void WidgetsStoresNothingWithoutASignedInSession()
    {
        Query("DELETE FROM Widgets WHERE WidgetId = 'widget9'");
        new Browser().Get("/Forms/Widgets.aspx?column=column_2&order=3&collapsed=1&id=widget9");
        Assert.Empty(Widget("widget9"));
    }

    /// <summary>
    /// Both requests use one Browser, so its cookies carry whatever StoreReport.aspx keeps across
    /// to ReportPDF.aspx. The content parameter decodes to "%PDF-1.4 trips".
    /// </summary>
    static Browser Report(string name) =>
        new Browser().Get("/StoreReport.aspx?content=%25PDF-1.4%20trips&name=" + name).Get("/Forms/ReportPDF.aspx");

    static (string, string) Disposition(Browser browser) =>
        (browser.Response.Content.Headers.ContentDisposition.DispositionType, browser.Response.Content.Headers.ContentDisposition.FileName);

    [Fact]
    public void ReportPdfOpensAStoredReportInline()
    {
        var browser = Report("Trips.pdf");
        Assert.Equal("application/pdf", browser.Response.Content.Headers.ContentType.MediaType);
        Assert.Equal(("inline", "Trips.pdf"), Disposition(browser));
        Assert.Equal("%PDF-1.4 trips", browser.Html);
    }

    [Fact]
    public void ReportPdfSendsTheLiveTrackingHistoryAsAnAttachment()
    {
        var browser = Report("LiveTrackingHistory.pdf");
        Assert.Equal(("attachment", "LiveTrackingHistory.pdf"), Disposition(browser));
    }

    [Fact]
    public void ReportPdfNamesAReportStoredWithoutAFileNameReport()
    {
        var browser = new Browser().Get("/StoreReport.aspx?content=%25PDF-1.4%20trips").Get("/Forms/ReportPDF.aspx");
        Assert.Equal(("inline", "Report"), Disposition(browser));
    }

    [Fact]
    public void ReportPdfWritesNothingOnceTheStoredReportIsSent()
    {
        var browser = Report("Trips.pdf").Get("/Forms/ReportPDF.aspx");
        Assert.Equal("", browser.Html);
        Assert.NotEqual("application/pdf", browser.Response.Content.Headers.ContentType?.MediaType);
    }

    [Fact]
    public void EmployeeListShowsTheShiftsRosteredEmployees()
    {
        var browser = EmployeeList();
        Assert.Equal(new[] { "101", "102", "103", "104", "105", "106" }, browser.Rows("gvEmpDetails").Select(r => r[0]));
        Assert.Contains("id=\"btnGetRouteOptimization\"", browser.Html);
    }

    [Fact]
    public void NoTripModeListsAndRoutesEveryTripMode()
    {
        var browser = EmployeeList(tripMode: "");
        Assert.Equal(6, browser.Rows("gvEmpDetails").Count);
        // An empty trip mode still lists all six employees and produces a route list that starts
        // with vehicle 1.
        Assert.Contains("ConstructList('1,", browser.Post(Page, Shift("08", "", "btnGetRouteOptimization", "Get Route Optimization")).Html);
    }

    [Fact]
    public void RouteOptimizationSendsEachVehiclesStartPointAndStops()
    {
        // Each vehicle's segment begins with its start point and then its stops in stored sequence
        // order; segments end with # and are separated by |.
        Assert.Contains("ConstructList('1,12.9716,77.5946#1,12.9352,77.6245#1,12.9279,77.6271#1,12.9166,77.6101#"
            + "|2,12.9889,77.5741#2,13.0358,77.597#2,13.0285,77.5895#2,13.0206,77.6479#' )", Optimized().Html);
    }

    [Fact]
    public void ResequencingCallbackAnswersTheGridPage()
    {
        var browser = Optimized().Post(Page, Shift("08", "Pickup", "__CALLBACKID", "__Page", "__CALLBACKPARAM", Resequenced));
        Assert.EndsWith("RoutePlanningGrid.aspx", browser.Html);
    }

    [Fact]
    public void DistancesGiveCostsStartAndPickupTimesInTheNewOrder()
    {
        var grid = Routed("20 mins,12.4 km#18 mins,9.0 km#", "");
        // The vehicle costs 148.8 and 135 add up to the total 283.8, and the distances 12.4 and
        // 9.0 add up to 21.4. Employees appear in the reversed order that Resequenced sent, with
        // leg distances 5.5, 2.2 and 0.9 for vehicle 1.
        Assert.Equal(new[] { new[] { "1", "20 mins", "12.4 ", "148.8", "07:23:00" }, new[] { "2", "18 mins", "9.0 ", "135", "07:33:00" } },
            grid.Rows("gvVehicles"));
        Assert.Equal(new[] {
            new[] { "1", "103", "0", "5.5", "07:39:00" }, new[] { "1", "102", "1", "2.2", "07:46:00" }, new[] { "1", "101", "2", "0.9", "07:49:00" },
            new[] { "2", "106", "0", "8.1", "07:57:00" }, new[] { "2", "105", "1", "6.4", "08:16:00" }, new[] { "2", "104", "2", "1.1", "08:19:00" } },
            grid.Rows("gvEmployees"));
        Assert.Equal(new[] { new[] { "21.4", "283.8" } }, grid.Rows("gvTotals"));
    }

    [Fact]
    public void RoutePlanningSendsToSignInWithoutRefererOrSession()
    {
        // A signed-in browser that omits the Referer is redirected in the same way as a browser
        // with no session at all.
        Assert.StartsWith("/Login.aspx", Browser.SignedIn("planner").Get(Page, referer: false).Location);
        Assert.StartsWith("/Login.aspx", new Browser().Get(Page).Location);
    }

    [Fact]
    public void RoutePlanningServesTheAdminByItsSessionsLoginDetails()
    {
        Assert.Equal(6, EmployeeList("admin").Rows("gvEmpDetails").Count);
    }

    [Fact]
    public void PickupLegsOutsideThePeakWindowsUseTheNonPeakSpeed()
    {
        Query("UPDATE Organisations SET MorningPeakFrom = '05:00', MorningPeakTo = '06:00' WHERE OrgId = 1");
        try
        {
            var pickups = Routed("20 mins,12.4 km#18 mins,9.0 km#", "").Rows("gvEmployees").Take(3).Select(r => r[4]);
            Assert.Equal(new[] { "07:31:00", "07:34:00", "07:35:00" }, pickups);
        }
        finally
        {
            // The finally block restores the 07:00 to 10:00 window, so that later tests see the
            // same times as DistancesGiveCostsStartAndPickupTimesInTheNewOrder even if this test
            // fails.
            Query("UPDATE Organisations SET MorningPeakFrom = '07:00', MorningPeakTo = '10:00' WHERE OrgId = 1");
        }
    }

    [Fact]
    public void AVehicleThatCouldNotBeRoutedGetsNoTimesAndTheNextTakesItsOwnRate()
    {
        // Vehicle 1 is marked as unroutable, so the only distance entry goes to vehicle 2. The
        // totals 9 and 135 then come from vehicle 2 alone.
        var grid = Routed("18 mins,9.0 km#", "1,");
        Assert.Equal(new[] { new[] { "1", "", "", "", "" }, new[] { "2", "18 mins", "9.0 ", "135", "07:33:00" } }, grid.Rows("gvVehicles"));
        Assert.All(grid.Rows("gvEmployees").Take(3), r => Assert.Equal("", r[4]));
        Assert.Equal(new[] { new[] { "9", "135" } }, grid.Rows("gvTotals"));
    }

    [Fact]
    public void ShiftInHrListsAnyShiftInAndAnHourListsOnlyItsOwn()
    {
        Assert.Equal(6, EmployeeList(shiftIn: "Hr").Rows("gvEmpDetails").Count);
        // Hr in the hour list removes the shift-in filter, while an hour with no rostered shift
        // lists nobody.
        Assert.Empty(EmployeeList(shiftIn: "09").Rows("gvEmpDetails"));
    }
}
