/*
 * Picks an HTTP handler from the last segment of the request path, compared case-insensitively
 * against four .cpn names.
 */
using System;
using System.Web;

namespace SyriVex.Web
{
	public class SyriVexHandlerFactory : System.Web.IHttpHandlerFactory
	{
		public IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
		{
			IHttpHandler handler = null;

			var path = context.Request.Path.Substring(context.Request.Path.LastIndexOf("/") + 1);
			// For "/promo/Vote.cpn" the segment is "vote.cpn" and a VoteHandler is returned. Any
			// other name leaves the handler null.
			switch (path.ToLower())
			{
				case "scripts.cpn" :
					handler = new ScriptsHandler();
					break;
				case "omniture.cpn" :
					handler = new OmnitureHandler();
					break;
				case "xmldata.cpn" :
					handler = new XmlDataHandler();
					break;
				case "vote.cpn":
					handler = new VoteHandler();
					break;
			}

			return handler;
		}

		public void ReleaseHandler(IHttpHandler handler)
		{
			//do nothing
		}
	}
}
