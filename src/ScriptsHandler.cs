/*
 * Serves several JavaScript sources as one text/javascript response. Everything after the first
 * '=' in the raw URL is split on '&'. Entries ending in .js come from an embedded resource when
 * prefixed res:, or otherwise from a file mapped through the server, and all other entries are
 * ignored. The joined text is encoded with the request's encoding and sent with a matching
 * Content-Length.
 */
using System;
using System.Text;
using System.Web;
using System.Reflection;
using System.IO;

namespace SyriVex.Web
{
	public class ScriptsHandler : IHttpHandler
	{
		public bool IsReusable
		{
			get { return true; }
		}

		public void ProcessRequest(HttpContext context)
		{
			StringBuilder scripts = new StringBuilder();

            // Example: "/s.axd?f=res:a.js&/js/b.js" gives "res:a.js&/js/b.js". With no '=',
            // IndexOf returns -1 and the whole raw URL is used.
            var paths = context.Request.RawUrl.Substring(context.Request.RawUrl.IndexOf("=") + 1);

			foreach(string path in paths.Split('&'))
            {
                if (path.ToLower().EndsWith(".js"))
                {
                    if (path.ToLower().StartsWith("res:"))
                    {
                        //resource script
                        scripts.AppendLine(this.ReadResource("SyriVex.Web.Resources." + path.ToLower().Replace("res:", "")));
                    }
                    else
                    {
                        //file script
                        scripts.AppendLine(this.ReadFile(context.Server.MapPath(path)));
                    }
                }
			}

			// Content-Length counts the encoded bytes, not the characters.
			var raw = context.Request.ContentEncoding.GetBytes(scripts.ToString().Replace("ï»¿", ""));
			context.Response.ContentType = "text/javascript";
			context.Response.ContentEncoding = context.Request.ContentEncoding;
			context.Response.AppendHeader("Content-Length", raw.Length.ToString());
			context.Response.OutputStream.Write(raw, 0, raw.Length);
			context.Response.Flush();
		}

		private string ReadFile(string fileName)
		{
			string fileContents = string.Empty;
			using (StreamReader reader = new StreamReader(fileName))
			{
				fileContents = reader.ReadToEnd().Replace("ï»¿", "");
			}
			return fileContents;
		}

		private string ReadResource(string resourceName)
		{
			string fileContents = string.Empty;
			Assembly assembly = Assembly.GetExecutingAssembly();
			// An unknown resource name yields a null stream, and the StreamReader constructor
			// throws ArgumentNullException.
			using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream(resourceName)))
			{
				fileContents = reader.ReadToEnd().Replace("ï»¿", "");
			}
			return fileContents;
		}
	}
}
