/*
 * Base page for promotions. During PreInit it first enforces the HTTP or HTTPS scheme, then loads
 * the promotion definition from an XML file and emits it as a startup script. Subclasses change
 * the file, the SSL requirement and a host filter by overriding the virtual properties.
 */
using System;
using System.Web.UI;

namespace SyriVex.Web
{
	public abstract class BasePromotionPage : Page
	{
		protected PromoDefinition Promotion { get; private set; }
		protected virtual string PromoDefinitionFile { get { return Server.MapPath("Scripts/Promotion.xml"); } }
		protected virtual bool RequireSSL { get { return false; } }
		protected virtual string SSLHostFilter { get { return string.Empty; } }

		protected override void OnPreInit(EventArgs e)
		{
			EnsureValidProtocol();
			base.OnPreInit(e);
			Promotion = new PromoDefinition(PromoDefinitionFile);
			RegisterPromotionScript();
		}

		protected virtual void RegisterPromotionScript()
		{
			Page.ClientScript.RegisterStartupScript(GetType(), "promoDefinition", Promotion.ToString(), true);
		}

		protected virtual void EnsureValidProtocol()
		{
			// When a host filter is set, only requests whose authority matches it
			// case-insensitively get the scheme check; other hosts are never redirected.
			if (!string.IsNullOrEmpty(this.SSLHostFilter))
			{
				if (Request.Url.Authority.ToLower() != this.SSLHostFilter.ToLower())
				{
					return;
				}
			}

			string redirectProtocol = string.Empty;

			if (Request.IsSecureConnection && !RequireSSL)
				redirectProtocol = "http://";
			else if (!Request.IsSecureConnection && RequireSSL)
				redirectProtocol = "https://";

			if (!string.IsNullOrEmpty(redirectProtocol))
				Response.Redirect(redirectProtocol + Request.Url.Authority + Request.RawUrl, true);
		}

		public virtual string GetAnalyticsPath()
		{
			return "promos/" + Promotion.ClientName + Request.Path;
		}
	}
}
