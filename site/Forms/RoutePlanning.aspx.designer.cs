// The controls of RoutePlanning.aspx that the page's code uses.
using System.Web.UI.WebControls;

public partial class Forms_RoutePlanning1
{
    protected TextBox txtDate;
    protected DropDownList ddlShiftinTime;
    protected DropDownList ddlShiftinTimeMinutes;
    protected DropDownList ddlShiftOutTime;
    protected DropDownList ddlShiftOutTimeMinutes;
    protected DropDownList ddlTripMode;
    protected Panel pnlEmployeeDetails;
    protected GridView gvEmpDetails;
    protected Button btnGetRouteOptimization;
    protected Label lblProgressStatus;
    protected Label lblProgressStatus1;
    protected Label lblDistance;
    protected HiddenField hdnDistance;
    protected HiddenField hdnInValidVeh;
    protected HiddenField hdnLogout;
}
