<%-- Stand-in for the product's sign-in, which this code does not hold: it asks for a seed user's name
     only, records the session's user where ConfigurationFacade.LoadLoginDetails reads it, and sets the
     session values the pages read. --%>
<%@ Page Language="C#" %>
<%@ Import Namespace="System.Data" %>
<%@ Import Namespace="MySqlConnector" %>
<script runat="server">
    protected void btnSignIn_Click(object sender, EventArgs e)
    {
        object isAdmin;
        using (MySqlConnection connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["TransportDb"].ConnectionString))
        using (MySqlCommand command = new MySqlCommand("REPLACE INTO UserSessions (SessionId, UserId) SELECT @SessionId, UserId FROM Users"
            + " WHERE UserName = @UserName; SELECT IsAdmin FROM Users WHERE UserName = @UserName", connection))
        {
            command.Parameters.AddWithValue("@SessionId", Session.SessionID);
            command.Parameters.AddWithValue("@UserName", txtUserName.Text.Trim());
            connection.Open();
            isAdmin = command.ExecuteScalar();
        }
        if (isAdmin == null)
        {
            lblMessage.Text = "Unknown user name.";
            return;
        }
        DataTable dtLoginDetails = null;
        BusinessFacade.ConfigurationFacade.LoadLoginDetails(Session.SessionID, ref dtLoginDetails);
        Session["LoginDetails"] = dtLoginDetails;
        Session["UserGroupPrivileges"] = dtLoginDetails.Rows[0]["UserGroupId"];
        Session["UserID"] = dtLoginDetails.Rows[0]["UserId"];
        Session["IsAnglerAdmin"] = Convert.ToBoolean(isAdmin);
        Response.Redirect("~/Forms/RoutePlanning.aspx");
    }
</script>
<html>
<head><title>Sign in</title></head>
<body>
    <form id="form1" runat="server">
        <p>Sign-in stand-in: enter a seed user's name.</p>
        <asp:TextBox ID="txtUserName" runat="server" />
        <asp:Button ID="btnSignIn" runat="server" Text="Sign in" OnClick="btnSignIn_Click" />
        <asp:Label ID="lblMessage" runat="server" />
    </form>
</body>
</html>
