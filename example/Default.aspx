<%@ Page Language="C#" Inherits="SyriVex.Web.BaseEntryPage" %>
<%@ Import Namespace="SyriVex.Web" %>
<%@ Import Namespace="SyriVex.Services.Client" %>
<script runat="server">
	protected override void OnInit(EventArgs e)
	{
		base.OnInit(e);
		Plugins.Add(new RequiredFileUploadPlugin("example", "promo", null, "Photo", false, false));
		Plugins.Add(new OptionalFileUploadPlugin("example", "promo", null, "Receipt", false, false));
		ValidateAntiForgeryToken = true;
		EntryCancelled += (sender, args) => Message.Text = "A photo is required.";
	}

	protected override void OnLoad(EventArgs e)
	{
		base.OnLoad(e);
		if (IsPostBack && Submit.CausedPostback())
			SubmitEntry();
	}

	protected override void EntrySucceeded(IPromoEntry entryData)
	{
		Response.Redirect(Promotion.ThanksUrl, true);
	}

	protected override void EntryFailed(IPromoEntry entryData, EntryFailureType type)
	{
		Response.Redirect(type == EntryFailureType.Closed ? Promotion.ClosedUrl : Promotion.AgainUrl, true);
	}
</script>
<!DOCTYPE html>
<html>
<head><title><%= Promotion.PromoName %></title></head>
<body>
	<form id="EntryForm" runat="server" enctype="multipart/form-data">
		<p><asp:Literal ID="Message" runat="server" /></p>
		<input type="hidden" name="PromoId" value="<%= Promotion.PromoId %>" />
		<p>Email <input type="text" name="Email" /></p>
		<p>Photo <input type="file" name="Photo" /></p>
		<p>Receipt (optional) <input type="file" name="Receipt" /></p>
		<%= AntiForgeryToken.Render(Context, "entry") %>
		<asp:LinkButton ID="Submit" runat="server" Text="Enter" />
	</form>
	<% this.Include("~/Controls/Rules.ascx", new { PromoName = Promotion.PromoName }); %>
	<% new OmnitureUrlProcessor(GetAnalyticsPath()).Render(Response); %>
</body>
</html>
