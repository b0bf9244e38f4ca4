/*
 * HTTP handler that passes the URL in request parameter "p" to OmnitureUrlProcessor and writes
 * that processor's string form to the response.
 */
using System;
using System.Web;

namespace SyriVex.Web
{
	public class OmnitureHandler : IHttpHandler
	{
		public bool IsReusable
		{
			get { return true; }
		}

		public void ProcessRequest(HttpContext context)
		{
			string url = context.Request.Params["p"];

			// A missing or empty "p" throws instead of writing anything.
			if(string.IsNullOrEmpty(url))
				throw new ArgumentNullException("p cannot be blank");

			OmnitureUrlProcessor processor = new OmnitureUrlProcessor(url);

			context.Response.Write(processor.ToString());
		}
	}
}
