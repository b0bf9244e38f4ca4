/*
 * Entry plugin that requires an uploaded file in a named form field. PreProcess reads the file and
 * ProcessUpload sends its bytes as Base64 to FileService under the configured site, application
 * and subdirectory. On status 200 the stored file name goes into the entry's ExtraFields under the
 * same field name. A missing, empty or failed upload cancels the entry.
 */
using System;
using System.Web;
using System.ComponentModel;
using System.IO;
using SyriVex.Services.Client;

namespace SyriVex.Web
{
	public class RequiredFileUploadPlugin : BaseEntryPlugin
	{
		public string PostField { get; private set; }
		public string Site { get; private set; }
		public string ApplicationName { get; private set; }
		public string SubDirectory { get; set; }
		public bool Overwrite { get; private set; }
		public bool AutoRename { get; private set; }
		protected string FileLocation { get; set; }

		public RequiredFileUploadPlugin(string site, string application, string subdir, string postField, bool autoRename, bool overwrite)
		{
			// Site, application and postField must be non-empty, while a null subdir becomes an
			// empty string.
			EnsureParam("site", site);
			EnsureParam("application", application);
			EnsureParam("postField", postField);

			this.Site = site;
			this.ApplicationName = application;
			this.SubDirectory = subdir ?? string.Empty;
			this.PostField = postField;
			this.AutoRename = autoRename;
			this.Overwrite = overwrite;
		}

		public override void PreProcess(HttpRequest request, IPromoEntry entryData, CancelEventArgs e)
		{
			var file = request.Files[PostField];

			//missing file should get caught by fail validation on web page
			if (file == null || file.ContentLength == 0)
			{
				e.Cancel = true;
				return;
			}

			// ProcessUpload sets FileLocation before returning true, so the next lines read the
			// location from this upload.
			e.Cancel = !ProcessUpload(file);

			if (!e.Cancel)
				entryData.ExtraFields[PostField] = Path.GetFileName(FileLocation);
		}

		public override void PostProcess(HttpResponse response, EntryResponse serviceResponse)
		{
			//nothing to do
		}

		protected virtual bool ProcessUpload(HttpPostedFile file)
		{
			
			var fileName = Path.GetFileName(file.FileName);

			if (this.AutoRename)
				fileName = Guid.NewGuid().ToString() + Path.GetExtension(fileName);

			byte[] buf = new byte[file.ContentLength];
			// Read may return fewer bytes than asked for, so this loops until the buffer is full
			// or Read returns 0.
			for (int read = 0, count = 1; read < buf.Length && count > 0; read += count)
				count = file.InputStream.Read(buf, read, buf.Length - read);
			string b64String = Convert.ToBase64String(buf);

			FileServiceResponse response = FileService.Instance.CreateResponse(this.Site, this.ApplicationName, this.SubDirectory, fileName, b64String, this.Overwrite);

			// Only status 200 counts as success; any other code leaves FileLocation unchanged and
			// cancels the entry.
			if (response.StatusCode == 200)
				this.FileLocation = response.Location;

			return response.StatusCode == 200;
		}

		private void EnsureParam(string name, string value)
		{
			if (string.IsNullOrEmpty(value))
				throw new ArgumentNullException(name);
		}
	}
}
