<%@ Control Language="C#" %>
<script runat="server">
	public string PromoName { get; set; }
</script>
<p>Official rules of the <%= PromoName %>.</p>
