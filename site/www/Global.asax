<%@ Application Language="C#" %>
<script runat="server">
	void Session_Start(object sender, EventArgs e)
	{
		Session["DBStr"] = System.Configuration.ConfigurationManager.ConnectionStrings["DBStr"].ConnectionString;
	}
</script>
