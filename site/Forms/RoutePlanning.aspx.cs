/*
 * Plans shuttle routes for one shift. The user picks a shift date, in and out times and a trip
 * mode, which fills an employee grid. The business facade then returns a route dataset, and the
 * page turns it into a stop string for the client script `ConstructList`. The client sends a
 * resequenced stop list back through the page callback, and `RaiseCallbackEvent` stores it as
 * `Session["dtSeq"]`. A later `btnDistance` postback merges that order, with the distances posted
 * in `hdnDistance`, into the route dataset held in `Session["dsRouteDetails"]`, computes costs and
 * pickup times, and redirects to the grid page. The shift selections live in ViewState between
 * postbacks, and the steps must run in that order within one session.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Text;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Globalization;
using System.Net.Mail;

using log4net;

using System.Reflection;


using DevExpress.Utils;

using DevExpress.Web;
using DevExpress.Web.Data;

using DevExpress.Data;
using System.Web.Configuration;

public partial class Forms_RoutePlanning1 : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState, System.Web.UI.ICallbackEventHandler
{
    #region DeclarationSection

    /// <summary>
    /// The logger is named after the class; each error line below prefixes the user id, user name
    /// and session id, taking them from ViewState when they are present.
    /// </summary>
    private static readonly ILog log = LogManager.GetLogger(typeof(Forms_RoutePlanning1).Name);
    string jScriptValidator = string.Empty;
    /// <summary>
    /// Resequenced stop table. `createTable` rebuilds it for each callback and it is handed on
    /// through `Session["dtSeq"]`, because page fields do not survive between requests.
    /// </summary>
    DataTable dtseqorder = new DataTable();
    /// <summary>
    /// Route dataset from the facade. Table 1 holds vehicle rows (trip time, distance, cost, rate
    /// per km, start time), table 2 holds employee stop rows (vehicle, employee, coordinates,
    /// sequence, distance, pickup time), and table 3 has one summary row (totals, peak windows,
    /// speeds).
    /// </summary>
    DataSet dsRouteOptimizationDetails = new DataSet();
    ImageButton imgExpand = new ImageButton();
    ImageButton imgExpandVehicle = new ImageButton();
    /// <summary>
    /// Employees for the chosen shift, also cached in `Session["RouteEmployees"]` so the page can
    /// rebuild the grid when the user comes back from the employee view.
    /// </summary>
    DataSet dsEmployeeDetails = new DataSet();
    string alertMsg = string.Empty;
    #endregion

    #region PageLoadSection

    /// <summary>
    /// Runs before load so that the user and org values are already in ViewState. It then registers
    /// the map API script tags, built with the `GoogleKey` app setting.
    /// </summary>
    public void Page_Init()
    {
        LoadLoginDetailsInViewState();

        //Adding Google Key for MAPs
        StringBuilder strScriptText = new StringBuilder();
        // Two script tags are emitted, the general loader and the maps API, and both carry the
        // same key in their query string.
        strScriptText.Append("<script src='http://www.google.com/jsapi?key=" + (ConfigurationManager.AppSettings["GoogleKey"]).ToString() + "' type='text/javascript'></script>");
        strScriptText.Append("<script src='http://maps.google.com/maps?file=api&amp;v=2&amp;key=" + (ConfigurationManager.AppSettings["GoogleKey"]).ToString() + "' type='text/javascript'></script>");
        // Registration is keyed by page type and name, so the tags are written only once per page.
        if (!ClientScript.IsClientScriptBlockRegistered(this.GetType(), "GoogleMapClientCode"))
        {
           ClientScript.RegisterClientScriptBlock(this.GetType(), "GoogleMapClientCode", strScriptText.ToString());
        }
        //End Adding Google Key

        log.Info((this.ViewState["UserId"] != null ? this.ViewState["UserId"].ToString() + " <" + (this.ViewState["UserName"] != null ? this.ViewState["UserName"].ToString() : "") + "> " : "Not logged in ") + " - " + Session.SessionID + "Page_Init Event - Google Key Registeration");
    }

    /// <summary>
    /// Gates every request. No referrer or no privileges in session sends the user to login. A
    /// non-empty `hdnLogout` only clears that field and skips the rest of the load. Otherwise the
    /// form is set up and the grid is rebound.
    /// </summary>
    protected void Page_Load(object sender, System.EventArgs e)
    {
        try
        {
            // A request with no referrer, such as a typed or bookmarked URL, is treated as a
            // logout: the session is cleared and the user is signed out.
            if (Request.ServerVariables["HTTP_REFERER"] == null)
            {

                Session.Clear();
                FormsAuthentication.SignOut();
                FormsAuthentication.RedirectToLoginPage("Logout=true");
                Response.Redirect("~/Login.aspx?Logout=true");

            }
            else if (Session["UserGroupPrivileges"] == null)
            {
                Session.Abandon();
                FormsAuthentication.SignOut();
                Response.Redirect("~/Login.aspx?Logout=false");
            }
            else if (hdnLogout != null && !string.IsNullOrEmpty(hdnLogout.Value))
            {

                // On this branch the grid is not rebound and the callback script is not registered
                // for this request.
                hdnLogout.Value = string.Empty;

            }
                
            else
            {
                Session["ModuleID"] = 7;
                if (!IsPostBack)
                {
                    // Starts the client map setup only on the first load.
                    ScriptManager.RegisterStartupScript(this,this.GetType(),"MapLoad","init();",true);
                    LoadLoginDetailsInViewState();

                    // The hour lists must be bound before `FieldsValues` sets their
                    // `SelectedIndex`; on an empty list that assignment would fail.
                    BindTimes();


                    FieldsValues();

                    // The employee panel stays hidden until an employee list has been generated.
                    pnlEmployeeDetails.Style.Add("display", "none");

                    btnGetRouteOptimization.Visible = false;

                }
                // Runs on every request, postbacks included, so the grid is rebuilt from the shift
                // values in ViewState. On the generate-list postback this runs with the old
                // values, and the click handler then rebinds with the new ones.
                BindEmployeeDetails();



                ClientScriptManager cs = this.Page.ClientScript;
                // Builds the client script that posts `arg` back to this page and hands the
                // returned string to `ReceiveServerData`. It is then wrapped as `CallServer(arg,
                // context)` for the page script.
                String cbReference = cs.GetCallbackEventReference(this, "arg", "ReceiveServerData", "context");
                String callbackScript = String.Format("function CallServer(arg, context) {{ {0}; }} ", cbReference);
                cs.RegisterClientScriptBlock(btnGetRouteOptimization.GetType(), "CallServerJs", callbackScript, true);

                
            }
        }
        catch (Exception ex)
        {
            // Errors are logged with their message only and swallowed, so the page still renders.
            log.ErrorFormat("{0} <{1}> {2}- Error in Route Planning page : {3}", (this.ViewState["UserId"] != null ?  this.ViewState["UserId"].ToString() : ""), (this.ViewState["UserName"] != null? this.ViewState["UserName"].ToString() : ""), Session.SessionID, ex.Message);

        }
    }


    #endregion

    #region PageLoadSection

    /// <summary>
    /// Default form values. In the hour list index 0 is "Hr", so index 9 selects "08" and index 18
    /// selects "17".
    /// </summary>
    public void FieldsValues()
    {
        // Written as dd/MM/yyyy, the exact format that `ParseExact` later expects for the shift
        // date.
        txtDate.Text = DateTime.Now.ToString("dd/MM/yyyy"); //to load date
        ddlShiftinTime.SelectedIndex = 9;
        ddlShiftinTimeMinutes.SelectedIndex = 0;
        ddlShiftOutTime.SelectedIndex = 18;
        ddlShiftOutTimeMinutes.SelectedIndex = 0;
        ddlTripMode.SelectedIndex = 1;

    }
    /// <summary>
    /// Drops the route dataset and the deleted-employee table from session, so a newly generated
    /// list does not mix with an earlier route.
    /// </summary>
    private void ClearSessionAddRemove()
    {
        Session["dsRouteDetails"] = null;
        Session["dtDeletedEmps"] = null;
        
        this.ViewState["AlertMsg"] = null;
    }

    #endregion

    #region User-Defined functions

    /// <summary>
    /// Bind the Employee Details
    /// </summary>
    public void BindEmployeeDetails()
    {
     // Chooses one of three sources. It restores the form and grid from session after a return
     // from the employee view, queries the facade when ViewState holds shift values, or hides the
     // panel when nothing has been chosen.
     try
        {
            // To show the Employees page from View Employee page
       if (Session["isBackToRoute"] != null)
        {
            // If the flag exists but is false, none of the branches runs and the panel is left as
            // it already was.
            if (Convert.ToBoolean(Session["isBackToRoute"].ToString()))
            {
                pnlEmployeeDetails.Style.Add("display", "display");
                btnGetRouteOptimization.Visible = true;
                // The six fields are written at the `Session["RouteEmployeeDetails"]` assignment
                // below, in this order: in hour, in minutes, out hour, out minutes, date, trip
                // mode. The mode field is empty when no mode was stored, because concatenating
                // null adds nothing.
                string[] EmpDetails= Session["RouteEmployeeDetails"].ToString().Split('#');
                ddlShiftinTime.SelectedValue = EmpDetails[0];
                ddlShiftinTimeMinutes.SelectedValue = EmpDetails[1];
                ddlShiftOutTime.SelectedValue = EmpDetails[2];
                ddlShiftOutTimeMinutes.SelectedValue = EmpDetails[3];
                txtDate.Text =EmpDetails[4];
                ddlTripMode.SelectedValue = EmpDetails[5];

                dsEmployeeDetails = Session["RouteEmployees"] as DataSet;
                gvEmpDetails.DataSource = dsEmployeeDetails;
                gvEmpDetails.DataBind();


                ViewState["ShiftIn"] = ddlShiftinTime.SelectedValue;
                ViewState["ShiftOut"] = ddlShiftOutTime.SelectedValue;
                ViewState["ShiftinMinutes"] = ddlShiftinTimeMinutes.SelectedValue;
                ViewState["ShiftoutMinutes"] = ddlShiftOutTimeMinutes.SelectedValue;
                ViewState["ShiftDate"] = txtDate.Text.Trim();
                // An empty selection is stored as null, so the facade receives no trip mode rather
                // than an empty string.
                ViewState["TripMode"] = String.IsNullOrEmpty(ddlTripMode.SelectedValue) ? null : ddlTripMode.SelectedValue;
                // The flag is cleared so that later postbacks take the ViewState branch instead of
                // restoring again.
                Session["isBackToRoute"] = null;
            }

        }
        else if (ViewState["ShiftIn"] != null || ViewState["ShiftOut"] != null)
        {
            pnlEmployeeDetails.Style.Add("display", "display");
            btnGetRouteOptimization.Visible = true;
                // "Hr" means no hour and is passed as a null TimeSpan; otherwise hour and minutes
                // become a TimeSpan, so "08" and "30" give 08:30:00. The org id comes from the
                // login details.
                dsEmployeeDetails = BusinessFacade.ConfigurationFacade.GetShiftEmployees
                    (
                    ViewState["ShiftIn"].ToString() == "Hr" ? (TimeSpan?)null : TimespanFormat(Convert.ToInt32(ViewState["ShiftIn"].ToString()), Convert.ToInt32(ViewState["ShiftinMinutes"].ToString())),
                    ViewState["ShiftOut"].ToString() == "Hr" ? (TimeSpan?)null : TimespanFormat(Convert.ToInt32(ViewState["ShiftOut"].ToString()), Convert.ToInt32(ViewState["ShiftoutMinutes"].ToString())),
                    DateTime.ParseExact(ViewState["ShiftDate"].ToString(), "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture),
                    null,
                    null,
                    null,
                    (string)ViewState["TripMode"],
                    Convert.ToInt64(ViewState["OrgId"].ToString())
                    );

                gvEmpDetails.DataSource = dsEmployeeDetails;
                gvEmpDetails.DataBind();

                // Saved so that a return from the employee view can restore the same selections
                // through the split above.
                Session["RouteEmployeeDetails"] = ViewState["ShiftIn"].ToString() + "#" + ViewState["ShiftinMinutes"].ToString() + "#" + 
                    ViewState["ShiftOut"].ToString() + "#" + ViewState["ShiftoutMinutes"].ToString() + "#" + ViewState["ShiftDate"].ToString() + "#" 
                    +ViewState["TripMode"];
                Session["RouteEmployees"] = dsEmployeeDetails;

        }
        else
        {
            // Nothing has been chosen yet, so both the panel and the optimisation button are
            // hidden.
            btnGetRouteOptimization.Visible = false;
            pnlEmployeeDetails.Style.Add("display", "none");
        }
     
        }
     catch (Exception ex)
        {
            log.ErrorFormat("{0} <{1}> {2}- Error in Route Planning page : {3}", (this.ViewState["UserId"] != null ? this.ViewState["UserId"].ToString() : ""), (this.ViewState["UserName"] != null ? this.ViewState["UserName"].ToString() : ""), Session.SessionID, ex.Message);
        }
    }

    /// <summary>
    /// Defines the resequenced stop table. `ReorderDataset` reads its columns by position (0
    /// vehicle, 1 latitude, 2 longitude, 3 sequence, 4 distance), so the order in which the columns
    /// are added matters.
    /// </summary>
    public void createTable()
    {
        dtseqorder = new DataTable();

        DataColumn dtColumn = new DataColumn();
        dtColumn.DataType = System.Type.GetType("System.Int64");
        dtColumn.ColumnName = "VehicleId";
        dtseqorder.Columns.Add(dtColumn);

        dtColumn = new DataColumn();
        dtColumn.DataType = System.Type.GetType("System.Double");
        dtColumn.ColumnName = "Latitude";
        dtseqorder.Columns.Add(dtColumn);

        dtColumn = new DataColumn();
        dtColumn.DataType = System.Type.GetType("System.Double");
        dtColumn.ColumnName = "Longitude";
        dtseqorder.Columns.Add(dtColumn);

        dtColumn = new DataColumn();
        dtColumn.DataType = System.Type.GetType("System.Int32");
        dtColumn.ColumnName = "SeqNo";
        dtseqorder.Columns.Add(dtColumn);

        dtColumn = new DataColumn();
        dtColumn.DataType = System.Type.GetType("System.Double");
        dtColumn.ColumnName = "Distance";
        dtseqorder.Columns.Add(dtColumn);
    }

    #endregion

    #region CallBack

    /// <summary>
    /// Set by `RaiseCallbackEvent` and read by `GetCallbackResult`; ASP.NET calls the two in that
    /// order within one callback request.
    /// </summary>
    string callbackResult;


    /// <summary>
    /// Getting Callback Result
    /// </summary>
    public string GetCallbackResult()
    {
        // This string is what the client's `ReceiveServerData` receives.
        return callbackResult;
    }

    public void RaiseCallbackEvent(string eventArgument)
    {
        lblProgressStatus.Text = "Updating the save process..";
        lblProgressStatus1.Text = string.Empty;
        // The table is rebuilt from scratch, so each callback replaces the previous sequence
        // entirely.
        createTable();

        string[] strStopsArray;

        // Vehicles are separated by '|'. Inside a vehicle, stops are separated by '#' and hold
        // "VehicleId,Latitude,Longitude,Distance". For "5,0,0,0#5,1.5,2.5,1.2#5,3.5,4.5,0.8" the
        // first segment is skipped, giving rows for vehicle 5 with SeqNo 0 and 1 and distances 1.2
        // and 0.8.
        strStopsArray = eventArgument.Split(new string[] { "|" }, StringSplitOptions.None);

        foreach (string strStops in strStopsArray)
        {
            string[] strStop = strStops.Split(new string[] { "#" }, StringSplitOptions.None);
            int SeqNo = 0;
            int count = 0;
            foreach (string strStopDetail in strStop)
            {

                // The first segment of each vehicle group is skipped; in the string built by
                // `btnGetRouteOptimization_Click` that segment is the vehicle's From point.
                if (count == 0)
                {
                    count++;
                    continue;
                }

                string[] strStopFields = strStopDetail.Split(new string[] { "," }, StringSplitOptions.None);

                DataRow dr = dtseqorder.NewRow();
                dr["VehicleId"] = Convert.ToInt64(strStopFields[0]);
                dr["Latitude"] = Convert.ToDouble(strStopFields[1]);
                dr["Longitude"] = Convert.ToDouble(strStopFields[2]);
                // Sequence numbers restart at 0 for each vehicle group.
                dr["SeqNo"] = SeqNo;
                dr["Distance"] = Convert.ToDouble(strStopFields[3]);

                dtseqorder.Rows.Add(dr);
                SeqNo++;
            }
        }
        eventArgument = string.Empty;
        // `ReorderDataset` reads this table on the `btnDistance` postback, so the callback must
        // have run earlier in the same session.
        Session["dtSeq"] = dtseqorder;
        // The name of the grid page is returned to the client as the callback result.
        callbackResult = "RoutePlanningGrid.aspx";
    }

    #endregion

    /// <summary>
    /// Sequence grid values and dataset updating of Route Planning Optimization 
    /// </summary>
    public void ReorderDataset()
    {
        // Merges the client's resequenced stops and posted distances into the route dataset. It
        // fills trip time, distance and cost per vehicle row and the summary totals, renumbers the
        // employee stops, then computes pickup times and redirects.
        dtseqorder = Session["dtSeq"] as DataTable; // To get the resequenced table

        dsRouteOptimizationDetails = Session["dsRouteDetails"]as DataSet;

        // The entries are '#'-separated; the loop stops one short of the length, which skips the
        // empty piece after the trailing '#'. `hdnInValidVeh` is read the same way with ','.
        string[] distances = hdnDistance.Value.Split('#');
        lblDistance.Text = string.Empty;
        hdnDistance.Value = string.Empty;
        double totalDist = 0;
        double totalCost = 0;
        bool isExVehicleId = false;
        string[] arrVehicleId = hdnInValidVeh.Value.Split(',');
        for (int i = 0; i < distances.Length - 1; i++)
        {
            #region Filter out the JSON strings other than Shift & Allocate Employees page
            for (int j = 0; j < arrVehicleId.Length - 1; j++)
            {
                if (dsRouteOptimizationDetails.Tables[1].Rows[i]["VehicleId"].ToString() == arrVehicleId[j])
                {
                    isExVehicleId = true;
                    break;
                }
            }
            // For a vehicle in the posted list, the values are written one row further down (i +
            // 1) rather than to row i.
            if (isExVehicleId)
            {
                string[] strTime = distances[i].Split(',');
                // The distance is the text before the first 'k'; a second field of "12.4 km" gives
                // "12.4 ", which converts to 12.4.
                string[] strDistance = strTime[1].Split('k');
                if (dsRouteOptimizationDetails.Tables[1].Rows[i + 1]["TripTime"] != null)
                {
                    dsRouteOptimizationDetails.Tables[1].Rows[i + 1]["TripTime"] = strTime[0];
                    dsRouteOptimizationDetails.Tables[1].Rows[i + 1]["Distance"] = strDistance[0];
                    // Trip cost is distance times the RatePerKM of the vehicle's own row, e.g.
                    // 12.4 km at 10 per km gives 124.
                    dsRouteOptimizationDetails.Tables[1].Rows[i + 1]["TripCost"] = Convert.ToDouble(strDistance[0]) * Convert.ToDouble(dsRouteOptimizationDetails.Tables[1].Rows[i + 1]["RatePerKM"].ToString());
                    // Accepting changes right after each edit keeps every row Unchanged, so the
                    // dataset carries no pending edits when it is stored in session.
                    dsRouteOptimizationDetails.Tables[1].Rows[i + 1].AcceptChanges();
                    dsRouteOptimizationDetails.Tables[1].AcceptChanges();
                    totalDist += Convert.ToDouble(strDistance[0]);
                    totalCost += Convert.ToDouble(strDistance[0]) * Convert.ToDouble(dsRouteOptimizationDetails.Tables[1].Rows[i + 1]["RatePerKM"].ToString());
                }
            }
            else
            {
                string[] strTime = distances[i].Split(',');
                string[] strDistance = strTime[1].Split('k');
                dsRouteOptimizationDetails.Tables[1].Rows[i]["TripTime"] = strTime[0];
                dsRouteOptimizationDetails.Tables[1].Rows[i]["Distance"] = strDistance[0];
                // Cost is distance times that row's RatePerKM; 12.4 km at 10 per km gives 124.
                dsRouteOptimizationDetails.Tables[1].Rows[i]["TripCost"] = Convert.ToDouble(strDistance[0]) * Convert.ToDouble(dsRouteOptimizationDetails.Tables[1].Rows[i]["RatePerKM"].ToString());
                dsRouteOptimizationDetails.Tables[1].Rows[i].AcceptChanges();
                dsRouteOptimizationDetails.Tables[1].AcceptChanges();
                totalDist += Convert.ToDouble(strDistance[0]);
                totalCost += Convert.ToDouble(strDistance[0]) * Convert.ToDouble(dsRouteOptimizationDetails.Tables[1].Rows[i]["RatePerKM"].ToString());
            }
            #endregion
        }

        // Totals are stored as strings in the single summary row; for example, trips of 12.4 and 8
        // km give "20.4".
        dsRouteOptimizationDetails.Tables[3].Rows[0]["TotalDistance"] = totalDist.ToString();
        dsRouteOptimizationDetails.Tables[3].Rows[0]["TotalCost"] = totalCost.ToString();
        dsRouteOptimizationDetails.Tables[3].Rows[0].AcceptChanges();
        dsRouteOptimizationDetails.Tables[3].AcceptChanges();


        // For each resequenced stop, the matching stop rows for that vehicle and location are
        // found, and the first one in table order takes the new SequenceNo and EmpDistance.
        for (int i = 0; i < dtseqorder.Rows.Count; i++)
        {
            dsRouteOptimizationDetails.Tables[2].DefaultView.RowFilter = "Latitude= '" + dtseqorder.Rows[i][1].ToString() + "'AND Longitude='"
                + dtseqorder.Rows[i][2].ToString() + "'AND VehicleId='" + dtseqorder.Rows[i][0].ToString() + "'";
            if (dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().Rows.Count > 0)
            {
                for (int j = 0; j < dsRouteOptimizationDetails.Tables[2].Rows.Count; j++)
                {

                    if (dsRouteOptimizationDetails.Tables[2].Rows[j]["SequenceNo"].ToString() == dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().Rows[0]["SequenceNo"].ToString()
                        && dsRouteOptimizationDetails.Tables[2].Rows[j]["VehicleId"].ToString() == dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().Rows[0]["VehicleId"].ToString()
                        && dsRouteOptimizationDetails.Tables[2].Rows[j]["Latitude"].ToString() == dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().Rows[0]["Latitude"].ToString()
                        && dsRouteOptimizationDetails.Tables[2].Rows[j]["Longitude"].ToString() == dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().Rows[0]["Longitude"].ToString())
                    {
                        // Applies the same values to as many consecutive rows as the filter
                        // matched, so employees sharing one location get the same sequence. This
                        // assumes those rows sit next to each other in the table.
                        for (int k = 0; k < dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().Rows.Count; k++)
                        {
                            dsRouteOptimizationDetails.Tables[2].Rows[j]["SequenceNo"] = dtseqorder.Rows[i][3].ToString();
                            // A distance of "0" is stored as "0.01", so every stop carries a
                            // nonzero distance into the pickup-time calculation.
                            if (dtseqorder.Rows[i][4].ToString() != "0") dsRouteOptimizationDetails.Tables[2].Rows[j]["EmpDistance"] = dtseqorder.Rows[i][4].ToString();
                            else dsRouteOptimizationDetails.Tables[2].Rows[j]["EmpDistance"] = "0.01";
                            j++;
                        }
                        break;
                    }
                }
                dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().AcceptChanges();
                dsRouteOptimizationDetails.Tables[2].AcceptChanges();
            }
        }

        dsRouteOptimizationDetails.Tables[2].DefaultView.RowFilter = string.Empty;
        // The filter is cleared and stops are sorted by vehicle, then by sequence, for display on
        // the grid page.
        dsRouteOptimizationDetails.Tables[2].DefaultView.Sort = "VehicleId ASC,SequenceNo ASC";
        dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().AcceptChanges();
        dsRouteOptimizationDetails.Tables[2].AcceptChanges();
        dsRouteOptimizationDetails.Tables[2].AcceptChanges();
        dsRouteOptimizationDetails.AcceptChanges();
        // Stored as "date,mode," with a trailing comma.
        Session["TripDetails"] = txtDate.Text + "," + ddlTripMode.SelectedValue + ",";
        // This must be stored before `CalculatePickupTime`, which reads the dataset back from
        // session.
        Session["dsRouteDetails"] = dsRouteOptimizationDetails;

        CalculatePickupTime();
        // The redirect ends this request, so nothing after it runs.
        Response.Redirect("~/Forms/RoutePlanningGrid.aspx");
    }

    /// <summary>
    /// Calculation of Pickup Time
    /// </summary>
    public void CalculatePickupTime()
    {
        // Works out vehicle start times and per-employee pickup times from the shift-in time, the
        // distances and the speeds in the summary row, then writes the dataset back to session.
        dsRouteOptimizationDetails = Session["dsRouteDetails"] as DataSet;

        Int64 vehicleId;
        double distance;
        double speed;
        // An "Hr" shift-in counts as midnight here, where the facade calls pass null instead.
        TimeSpan shiftInTime = ViewState["ShiftIn"].ToString() == "Hr" ? new TimeSpan(0, 0, 0) : TimespanFormat(Convert.ToInt32(ViewState["ShiftIn"].ToString()), Convert.ToInt32(ViewState["ShiftinMinutes"].ToString()));
        TimeSpan morningPeakFrom = TimeSpan.Parse(dsRouteOptimizationDetails.Tables[3].Rows[0]["MorningPeakFrom"].ToString());
        TimeSpan morningPeakTo = TimeSpan.Parse(dsRouteOptimizationDetails.Tables[3].Rows[0]["MorningPeakTo"].ToString());
        TimeSpan eveningPeakFrom = TimeSpan.Parse(dsRouteOptimizationDetails.Tables[3].Rows[0]["EveningPeakFrom"].ToString());
        TimeSpan eveningPeakTo = TimeSpan.Parse(dsRouteOptimizationDetails.Tables[3].Rows[0]["EveningPeakTo"].ToString());

        // Only vehicle rows that have a trip time take part.
        dsRouteOptimizationDetails.Tables[1].DefaultView.RowFilter = "TripTime is not null";
        for (int i = 0; i < dsRouteOptimizationDetails.Tables[1].DefaultView.ToTable().Rows.Count; i++)
        {
            // Vehicle start times always use PeakSpeed, while the pickups further down use peak or
            // non-peak speed.
            speed = Convert.ToDouble(dsRouteOptimizationDetails.Tables[3].Rows[0]["PeakSpeed"].ToString());
            vehicleId = Convert.ToInt64(dsRouteOptimizationDetails.Tables[1].DefaultView.ToTable().Rows[i]["VehicleId"].ToString());
            distance = Convert.ToDouble(dsRouteOptimizationDetails.Tables[1].DefaultView.ToTable().Rows[i]["Distance"].ToString());

            for (int j = 0; j < dsRouteOptimizationDetails.Tables[1].Rows.Count; j++)
            {
                if (dsRouteOptimizationDetails.Tables[1].Rows[j]["VehicleId"].ToString() == vehicleId.ToString())
                {
                    // Start time is the shift-in minus the travel minutes, rounded by
                    // `Convert.ToInt32`. At shift-in 08:30, 12.4 km and speed 20, that is 37.2, so
                    // 37 minutes, giving new TimeSpan(8, -7, 0), which is 07:53:00. The TimeSpan
                    // constructor normalises the negative minutes.
                    TimeSpan VehStartTime = new TimeSpan(shiftInTime.Hours, shiftInTime.Minutes - Convert.ToInt32((distance / speed) * 60), 0);
                    dsRouteOptimizationDetails.Tables[1].Rows[j]["VehicleStartTime"] = VehStartTime.ToString();
                    dsRouteOptimizationDetails.Tables[1].Rows[j].AcceptChanges();
                    dsRouteOptimizationDetails.Tables[1].AcceptChanges();
                    dsRouteOptimizationDetails.AcceptChanges();
                    break;
                }
            }
            // The same start time is kept as the running clock for this vehicle's pickups.
            TimeSpan startTime = new TimeSpan(shiftInTime.Hours, shiftInTime.Minutes - Convert.ToInt32((distance / speed) * 60), 0);

            dsRouteOptimizationDetails.Tables[2].DefaultView.RowFilter = "VehicleId='" + vehicleId.ToString() + "'";
            dsRouteOptimizationDetails.Tables[2].DefaultView.Sort = "SequenceNo ASC";
            // Peak speed applies when the shift-in falls inside either peak window, both ends
            // included; otherwise non-peak speed applies.
            if ((shiftInTime >= morningPeakFrom && shiftInTime <= morningPeakTo) || (shiftInTime >= eveningPeakFrom && shiftInTime <= eveningPeakTo))
            {
                speed = Convert.ToDouble(dsRouteOptimizationDetails.Tables[3].Rows[0]["PeakSpeed"].ToString());
            }
            else
            {
                speed = Convert.ToDouble(dsRouteOptimizationDetails.Tables[3].Rows[0]["NonPeakSpeed"].ToString());
            }
            // `ToTable` builds a fresh copy of the filtered and sorted view on each call. The
            // writes only touch PickupTime, so the row order seen here stays the same.
            for (int j = 0; j < dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().Rows.Count; j++)
            {
                Int64 employeeId = Convert.ToInt64(dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().Rows[j]["EmployeeId"].ToString());
                distance = Convert.ToDouble(dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().Rows[j]["EmpDistance"].ToString());

                for (int k = 0; k < dsRouteOptimizationDetails.Tables[2].Rows.Count; k++)
                {
                    if (dsRouteOptimizationDetails.Tables[2].Rows[k]["EmployeeId"].ToString() == employeeId.ToString())
                    {
                        // Each pickup adds that stop's travel time to the previous pickup. From
                        // 07:53 with 3 km at speed 30 it adds 6 minutes, giving 07:59; the next 2
                        // km adds 4, giving 08:03. Only hours and minutes are kept.
                        TimeSpan pickupTime = new TimeSpan(startTime.Hours, startTime.Minutes + Convert.ToInt32((distance / speed) * 60), 0);
                        dsRouteOptimizationDetails.Tables[2].Rows[k]["PickupTime"] = pickupTime.ToString();
                        dsRouteOptimizationDetails.Tables[2].Rows[k].AcceptChanges();
                        dsRouteOptimizationDetails.Tables[2].AcceptChanges();
                        dsRouteOptimizationDetails.AcceptChanges();
                        startTime = pickupTime;
                        break;
                    }
                }
            }
        }
        // Filters are cleared and the display sort is restored before the dataset goes back to
        // session.
        dsRouteOptimizationDetails.Tables[2].DefaultView.RowFilter = string.Empty;
        dsRouteOptimizationDetails.Tables[1].DefaultView.RowFilter = string.Empty;
        dsRouteOptimizationDetails.Tables[2].DefaultView.Sort = "VehicleId ASC,SequenceNo ASC";
        Session["dsRouteDetails"] = dsRouteOptimizationDetails;
    }

    #region Shift Functions
    /// <summary>
    /// Converts the given time to TimeSpan Format.
    /// </summary>
    public TimeSpan TimespanFormat(int hours, int minutes)
    {
        // Builds a time of day from hour and minute, so (8, 30) gives 08:30:00.
        return new TimeSpan(hours, minutes, 0);
    }

    /// <summary>
    /// Bind the times - Hour for ShiftIn and ShiftOut
    /// </summary>
    public void BindTimes()
    {
        // "Hr" is the first item and means no hour chosen; the page tests for that text and turns
        // it into a null or zero time.
        try
        {
            string[] Hours = { "Hr", "00", "01", "02", "03", "04", "05", "06", "07", "08", "09", "10", "11", "12", "13", "14", "15", "16", "17", "18", "19", "20", "21", "22", "23" };

            ddlShiftinTime.DataSource = Hours;
            ddlShiftinTime.DataBind();


            ddlShiftOutTime.DataSource = Hours;
            ddlShiftOutTime.DataBind();

        }
        catch (Exception ex)
        {
            log.ErrorFormat("{0} <{1}> {2}- Error in Route Planning page : {3}", (this.ViewState["UserId"] != null ? this.ViewState["UserId"].ToString() : ""), (this.ViewState["UserName"] != null ? this.ViewState["UserName"].ToString() : ""), Session.SessionID, ex.Message);

        }
    }

    #endregion
    /// <summary>
    /// Copies UserId, UserName, UserGroupId and OrgId from the first login row into ViewState. For
    /// `IsAnglerAdmin` sessions the details are reloaded through the facade by session id. A null
    /// flag converts to false, so the session table is used. With no login details at all, the
    /// session is ended and the user is sent to login.
    /// </summary>
    public void LoadLoginDetailsInViewState()
    {
        try
        {
            if (Session["LoginDetails"] != null)
            {
                DataTable dtLoginDetails = new DataTable();

                if (!Convert.ToBoolean(Session["IsAnglerAdmin"]))
                {
                    dtLoginDetails = Session["LoginDetails"] as System.Data.DataTable;
                }
                else
                {
                    BusinessFacade.ConfigurationFacade.LoadLoginDetails(Session.SessionID, ref dtLoginDetails);
                }

                if (dtLoginDetails.Rows.Count > 0)
                {
                    this.ViewState["UserId"] = dtLoginDetails.Rows[0]["UserId"].ToString();
                    this.ViewState["UserName"] = dtLoginDetails.Rows[0]["UserName"].ToString();
                    this.ViewState["UserGroupId"] = dtLoginDetails.Rows[0]["UserGroupId"].ToString();
                    this.ViewState["OrgId"] = dtLoginDetails.Rows[0]["OrgId"].ToString();
                    
                }
            }
            else
            {
                Session.Abandon();
                FormsAuthentication.SignOut();
                Response.Redirect("~/Login.aspx?Logout=false");
            }
        }

        catch (Exception ex)
        {
            log.ErrorFormat("{0} <{1}> {2}- Error in Route Planning page : {3}", (this.ViewState["UserId"] != null ? this.ViewState["UserId"].ToString() : ""), (this.ViewState["UserName"] != null ? this.ViewState["UserName"].ToString() : ""), Session.SessionID, ex.Message);

        }
    }
    #region Events

    /// <summary>
    /// Saves the current selections to ViewState, rebinds the grid with them and clears any earlier
    /// route data. `Session["shiftin"]` gets "hour,minutes", for example "08,30".
    /// </summary>
    protected void btnGenerateEmployeeList_Click(object sender, EventArgs e)
    {
        try
        {
            ViewState["ShiftIn"] = ddlShiftinTime.SelectedValue;
            ViewState["ShiftOut"] = ddlShiftOutTime.SelectedValue;
            ViewState["ShiftinMinutes"] = ddlShiftinTimeMinutes.SelectedValue;
            ViewState["ShiftoutMinutes"] = ddlShiftOutTimeMinutes.SelectedValue;
            ViewState["ShiftDate"] = txtDate.Text.Trim();
            Session["shiftin"] = ddlShiftinTime.SelectedValue + "," + ddlShiftinTimeMinutes.SelectedValue;
            ViewState["TripMode"] = String.IsNullOrEmpty(ddlTripMode.SelectedValue) ? null : ddlTripMode.SelectedValue; 
            pnlEmployeeDetails.Visible = true;
            BindEmployeeDetails();
            ClearSessionAddRemove();
        }
        catch (Exception ex)
        {
            log.ErrorFormat("{0} <{1}> {2}- Error in Route Planning page : {3}", (this.ViewState["UserId"] != null ? this.ViewState["UserId"].ToString() : ""), (this.ViewState["UserName"] != null ? this.ViewState["UserName"].ToString() : ""), Session.SessionID, ex.Message);

        }
    }

    /// <summary>
    /// Fetches the optimised route and builds the stop string for `ConstructList`. Stop rows are
    /// grouped by vehicle; each group starts with the vehicle's From point followed by each stop as
    /// "VehicleId,lat,long#", and groups are joined by '|'. For rows 3A, 3B, 7C this gives
    /// "3,f3#3,A#3,B#|7,f7#7,C#".
    /// </summary>
    protected void btnGetRouteOptimization_Click(object sender, EventArgs e)
    {
        try
        {
            dsRouteOptimizationDetails = BusinessFacade.ConfigurationFacade.GetRouteOptimization(
                ViewState["ShiftIn"].ToString() == "Hr" ? (TimeSpan?)null : TimespanFormat(Convert.ToInt32(ViewState["ShiftIn"].ToString()), Convert.ToInt32(ViewState["ShiftinMinutes"].ToString())),
                ViewState["ShiftOut"].ToString() == "Hr" ? (TimeSpan?)null : TimespanFormat(Convert.ToInt32(ViewState["ShiftOut"].ToString()), Convert.ToInt32(ViewState["ShiftoutMinutes"].ToString())),
                DateTime.ParseExact(ViewState["ShiftDate"].ToString(), "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture),
                (string)ViewState["TripMode"],
                Convert.ToInt64(ViewState["OrgId"].ToString())
                );

            #region getting dataset & retreving string
            StringBuilder sb = new StringBuilder();
            if (dsRouteOptimizationDetails.Tables[2].Rows.Count > 0)
            {
                dsRouteOptimizationDetails.Tables[2].DefaultView.Sort = "VehicleId ASC";

                // ViewState holds the current vehicle id while the loop runs, and null marks the
                // first row.
                ViewState["tspVehicleId"] = null;
                string strStopDetail = string.Empty;

                for (int x = 0; x < dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().Rows.Count; x++)
                {
                    if (ViewState["tspVehicleId"] == null)
                    {
                        ViewState["tspVehicleId"] = dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().Rows[x]["VehicleId"].ToString();
                        strStopDetail = dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().Rows[x]["VehicleId"].ToString() + ","
                            + dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().Rows[x]["FromLatitude"].ToString() + "," +
                            dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().Rows[x]["FromLongitude"].ToString() + "#";
                        sb.Append(strStopDetail);
                    }
                    if (ViewState["tspVehicleId"].ToString() == dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().Rows[x]["VehicleId"].ToString())
                    {
                        strStopDetail = dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().Rows[x]["VehicleId"].ToString() + ","
                       + dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().Rows[x]["Latitude"].ToString() + "," +
                       dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().Rows[x]["Longitude"].ToString() + "#";
                        sb.Append(strStopDetail);
                    }
                    else
                    {
                        sb.Append("|");
                        ViewState["tspVehicleId"] = dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().Rows[x]["VehicleId"].ToString();
                        strStopDetail = dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().Rows[x]["VehicleId"].ToString() + ","
                               + dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().Rows[x]["FromLatitude"].ToString() + "," +
                               dsRouteOptimizationDetails.Tables[2].DefaultView.ToTable().Rows[x]["FromLongitude"].ToString() + "#";
                        sb.Append(strStopDetail);
                        // After opening a new vehicle group, the same row is processed again so
                        // that its own stop is appended in the matching branch.
                        x--;
                    }
                }
                ViewState["isCallback"] = true;
            }
            if (ViewState["isCallback"] != null)
            {
                // The string is placed inside a single-quoted JavaScript literal in the startup
                // script.
                ScriptManager.RegisterStartupScript(this, this.GetType(), "GetSequence", "javascript:ConstructList('" + sb.ToString() + "' );", true);
            }
            #endregion

            // `ReorderDataset` reads this dataset on the `btnDistance` postback.
            Session["dsRouteDetails"] = dsRouteOptimizationDetails;
            // The dataset in session is this same object, so it also ends the request without a
            // sort.
            dsRouteOptimizationDetails.Tables[2].DefaultView.Sort = string.Empty;
        }
        catch (Exception ex)
        {
            log.ErrorFormat("{0} <{1}> {2}- Error in Route Planning page : {3}", (this.ViewState["UserId"] != null ? this.ViewState["UserId"].ToString() : ""), (this.ViewState["UserName"] != null ? this.ViewState["UserName"].ToString() : ""), Session.SessionID, ex.Message);

        }
    }

    /// <summary>
    /// Posted once the client has filled `hdnDistance` and `hdnInValidVeh`. It relies on the stop
    /// table and route dataset that earlier steps left in session.
    /// </summary>
    protected void btnDistance_Click(object sender, EventArgs e)
    {
        ReorderDataset();
    }
    #endregion
}
