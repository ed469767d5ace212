/*
 * Saves where a logged-in user has placed a widget, using values from the query string. The column
 * number, position, collapsed flag and widget id are parsed and passed to
 * ConfigurationFacade.SaveWidgets. Requests without a UserID in session do nothing.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using BusinessFacade;
using DevExpress.Utils;
using DevExpress.XtraPrinting;
using DevExpress.Web;
using DevExpress.Web.Internal;
using DevExpress.Data;
using DevExpress.XtraReports.UI;
using DevExpress.XtraCharts;

public partial class Forms_Widgets : System.Web.UI.Page
{
    protected System.Web.UI.HtmlControls.HtmlForm form1;

    protected System.Web.Profile.DefaultProfile Profile
    {
        get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
    }

    protected ASP.global_asax ApplicationInstance
    {
        get
        {
            return (ASP.global_asax)this.Context.ApplicationInstance;
        }
    }

    protected void Page_Load(object sender, EventArgs e)
    {
        if (Session["UserID"] != null)
        {
            int UserId = Convert.ToInt32(Session["UserID"].ToString());
            string sColumn = Request.QueryString["column"];
            string[] Column = sColumn.Split(new Char[] { '_' });
            // The column number is the text after the first underscore, so "col_2" gives 2.
            int iColumn = Convert.ToInt32(Column[1]);
            // Convert.ToInt32 turns a missing (null) parameter into 0, and the same holds for
            // "collapsed".
            int iOrder = Convert.ToInt32(Request.QueryString["order"]);
            int iCollapsed = Convert.ToInt32(Request.QueryString["collapsed"]);

            string sId = Request.QueryString["id"];

            ConfigurationFacade.SaveWidgets(UserId, iColumn, iOrder, iCollapsed, sId);

        }
    }        
}
