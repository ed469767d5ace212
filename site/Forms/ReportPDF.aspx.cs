/*
 * Sends a PDF kept in session state to the browser: when the session holds a MemoryStream under
 * "FileName", the page writes its bytes as application/pdf, clears that entry so it is served
 * once, and ends the response.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using DevExpress.XtraReports.UI;

public partial class Forms_ReportPDF : System.Web.UI.Page
{


    protected void Page_Load(object sender, EventArgs e)
    {

        if (Session["FileName"] != null)
        {
            MemoryStream myStream = (MemoryStream)Session["FileName"];
            Response.Clear();
            
            // The name is read from a key prefixed with the session ID, falling back to Report.
            string strfileName = string.IsNullOrEmpty(Convert.ToString(Session[Session.SessionID + "_rptFileName"])) == false ? Session[Session.SessionID + "_rptFileName"].ToString() : "Report";
            Response.ContentType = "application/pdf";
            // Only LiveTrackingHistory.pdf downloads as an attachment; other names open inline.
            Response.AddHeader("Content-Disposition", (strfileName == "LiveTrackingHistory.pdf" ? "attachment;" : "inline;") + "filename=" + (string.IsNullOrEmpty(strfileName) == false ? strfileName : "Report"));
            Response.BinaryWrite(myStream.ToArray());
            Session["FileName"] = null;

            Response.End();
        }

    }
}
