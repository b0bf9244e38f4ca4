/*
 * Loads a promotion's settings from an XML file and renders them as a JavaScript snippet for
 * pages. The constructor streams through every element in the document and matches it by name
 * alone, so nesting doesn't matter and a repeated element overwrites the earlier value. Missing
 * elements leave their property null, or empty for the two lists. ToString writes two globals and
 * a promo_definition object with helpers that copy the settings into hidden form inputs through $.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;

namespace SyriVex.Web
{
	public class PromoDefinition
	{
		public string FileName { get; private set; }
		public int PromoId { get; set; }
		public string PromoName { get; set; }
		public string ClientName { get; set; }
		public string FolderName { get; set; }
		public IEnumerable<string> ExcludedProvinces { get; set; }
		public IEnumerable<string> ExtraFields { get; set; }
		public DateTime EndDate { get; set; }
		public string AgainUrl { get; set; }
		public string ClosedUrl { get; set; }
		public string ThanksUrl { get; set; }

		public PromoDefinition(string physicalPath)
		{
			this.FileName = physicalPath;
			this.ExcludedProvinces = new List<string>();
			this.ExtraFields = new List<string>();

			XmlTextReader reader = new XmlTextReader(FileName);
			// With no resolver, external DTDs and entities are not fetched while reading.
			reader.XmlResolver = null;
			try
			{
				while (reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						switch (reader.Name)
						{
							case "promotion":
								// The id is the first attribute of the promotion element, whatever
								// its name. With no attributes, Value is empty and int.Parse
								// throws FormatException.
								reader.MoveToFirstAttribute();
								this.PromoId = int.Parse(reader.Value);
								break;
							case "name":
								// ReadString returns the element's text up to any child markup.
								this.PromoName = reader.ReadString();
								break;
							case "client":
								this.ClientName = reader.ReadString();
								break;
							case "folder":
								this.FolderName = reader.ReadString();
								break;
							case "excludedProvinces":
								// Example: " AB, ON ,," gives AB and ON, because blanks are
								// trimmed and empty entries are dropped. The result is a lazy
								// query over the split array.
								var excludedProvinces = reader.ReadString().Split(',');
								this.ExcludedProvinces = excludedProvinces.Select(s => s.Trim()).Where(s => s.Length > 0);
								break;
							case "extraFields":
								var extraFields = reader.ReadString().Split(',');
								this.ExtraFields = extraFields.Select(s => s.Trim()).Where(s=> s.Length > 0);
								break;
							case "againUrl":
								this.AgainUrl = reader.ReadString();
								break;
							case "closedUrl":
								this.ClosedUrl = reader.ReadString();
								break;
							case "thanksUrl":
								this.ThanksUrl = reader.ReadString();
								break;
							case "endDate":
								// RoundtripKind keeps the Kind the text implies: a trailing Z
								// gives Utc, and no offset gives Unspecified.
								this.EndDate = XmlConvert.ToDateTime(reader.ReadString(), XmlDateTimeSerializationMode.RoundtripKind);
								break;
						}
					}
				}
			}
			finally
			{
				reader.Close();
			}
			// Without an endDate element the promotion never closes.
			if (EndDate == default(DateTime))
				this.EndDate = DateTime.MaxValue;
		}

		public override string ToString()
		{
			StringBuilder script = new StringBuilder();

			// Every text value goes through JavaScriptStringEncode because it is placed inside
			// single quotes.
			script.AppendFormat("var omni_client = '{0}';{1}", HttpUtility.JavaScriptStringEncode(this.ClientName), Environment.NewLine);
			script.AppendFormat("var omni_promo_name = '{0}';{1}", HttpUtility.JavaScriptStringEncode(this.FolderName), Environment.NewLine);
			script.AppendLine("var promo_definition = {");
			// The id is written as a bare number.
			script.AppendFormat("\tid: {0},{1}", this.PromoId, Environment.NewLine);
			script.AppendFormat("\tname: '{0}',{1}", HttpUtility.JavaScriptStringEncode(this.PromoName), Environment.NewLine);
			script.AppendFormat("\tfolder: '{0}',{1}", HttpUtility.JavaScriptStringEncode(this.FolderName), Environment.NewLine);
			// The lists are joined back with commas, so AB and ON become 'AB,ON'.
			script.AppendFormat("\texcludedProvinces: '{0}',{1}", HttpUtility.JavaScriptStringEncode(String.Join(",", ExcludedProvinces.ToArray())), Environment.NewLine);
			script.AppendFormat("\textraFields: '{0}',{1}", HttpUtility.JavaScriptStringEncode(String.Join(",", ExtraFields.ToArray())), Environment.NewLine);
			script.AppendFormat("\tagain: '{0}',{1}", HttpUtility.JavaScriptStringEncode(this.AgainUrl), Environment.NewLine);
			script.AppendFormat("\tclosed: '{0}',{1}", HttpUtility.JavaScriptStringEncode(this.ClosedUrl), Environment.NewLine);
			script.AppendFormat("\tthanks: '{0}',{1}", HttpUtility.JavaScriptStringEncode(this.ThanksUrl), Environment.NewLine);

			script.AppendLine("\tlink: function(page) {");
			// With an empty folder, link('thanks.aspx') gives '/thanks.aspx'. With the folder
			// spring it gives '/spring/thanks.aspx'.
			script.AppendLine("\t\tif(this.folder == null || this.folder.length == 0) return '/'+ page;");
			script.AppendLine("\t\treturn '/' + this.folder + '/' + page;");
			script.AppendLine("\t},");
			script.AppendLine("\tappendToForm: function(formId) {");
			script.AppendLine("\t\tthis.addHiddenField('PromoId', this.id, formId);");
			script.AppendLine("\t\tthis.addHiddenField('ExcludeProvinces', this.excludedProvinces, formId);");
			script.AppendLine("\t\tthis.addHiddenField('PromoFolder', this.folder, formId);");
			script.AppendLine("\t\tthis.addHiddenField('ExtraFields', this.extraFields, formId);");
			// The three URLs pass through link, so the form carries paths rooted at the promotion
			// folder.
			script.AppendLine("\t\tthis.addHiddenField('AgainUrl', this.link(this.again), formId);");
			script.AppendLine("\t\tthis.addHiddenField('ClosedUrl', this.link(this.closed), formId);");
			script.AppendLine("\t\tthis.addHiddenField('ThanksUrl', this.link(this.thanks), formId);");
			script.AppendLine("\t},");
			script.AppendLine("\taddHiddenField: function(id, value, form) {");
			script.AppendLine("\t\t//don't override page values");
			// An element already on the page with that id wins, and no hidden field is added.
			script.AppendLine("\t\tif ($('#' + id).length > 0)");
			script.AppendLine("\t\t\treturn;");
			script.AppendLine();
			script.AppendLine("\t\tvar tag = '<input type=\"hidden\" name=\"' + id + '\" id=\"' + id + '\" value=\"' + value + '\" />';");
			script.AppendLine("\t\t$(tag).appendTo(form);");
			script.AppendLine("\t}");
			script.AppendLine("};");

			return script.ToString();
		}
	}
}
