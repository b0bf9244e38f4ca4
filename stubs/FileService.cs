// Stand-in for the maker's file web service, which can't be had here: files are written under the
// site's App_Data/Files/<site>/<application>/<subDirectory>.
using System;
using System.IO;
using System.Web;

namespace SyriVex.Services.Client
{
	public class FileServiceResponse
	{
		public int StatusCode { get; set; }
		public string Location { get; set; }
	}

	public class FileService
	{
		public static readonly FileService Instance = new FileService();

		public FileServiceResponse CreateResponse(string site, string application, string subDirectory, string fileName, string base64, bool overwrite)
		{
			var folder = Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", "Files", site, application, subDirectory);
			var location = Path.Combine(folder, fileName);

			if (File.Exists(location) && !overwrite)
				return new FileServiceResponse { StatusCode = 409 };

			Directory.CreateDirectory(folder);
			File.WriteAllBytes(location, Convert.FromBase64String(base64));

			return new FileServiceResponse { StatusCode = 200, Location = location };
		}
	}
}
