<%-- Test page, copied into the site by test.sh for its run only: does the part of the report pages
     of the larger program, a PDF in Session["FileName"] and its name beside it. --%>
<%@ Page Language="C#" %>
<script runat="server">
    protected void Page_Load(object sender, EventArgs e)
    {
        Session["FileName"] = new System.IO.MemoryStream(System.Text.Encoding.ASCII.GetBytes(Request.QueryString["content"]));
        Session[Session.SessionID + "_rptFileName"] = Request.QueryString["name"];
    }
</script>
