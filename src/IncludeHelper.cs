/*
 * Extension methods that load a user control by virtual path, copy values onto it from another
 * object's public properties, and render it straight into the page's response output.
 */
using System;
using System.Linq;
using System.Web.UI;

namespace SyriVex.Web
{
	public static class IncludeHelper 
	{
		public static void Include(this TemplateControl host, string virtualPath)
		{
			Include(host, virtualPath, null);
		}

		public static void Include(this TemplateControl host, string virtualPath, object properties)
		{
			string url = host.ResolveUrl(virtualPath);

			Control userControl = host.LoadControl(url);

			if (properties != null)
			{
				var type = userControl.GetType();
				foreach (var pi in properties.GetType().GetProperties())
				{
					// Each source property is matched case-insensitively to a public instance
					// field or property on the control. The first match is used, and no match
					// throws ArgumentException naming the property.
					var member = type.GetMember(pi.Name, System.Reflection.MemberTypes.Field | System.Reflection.MemberTypes.Property, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.IgnoreCase).FirstOrDefault();
					if (member is System.Reflection.PropertyInfo)
					{
						((System.Reflection.PropertyInfo)member).SetValue(userControl, pi.GetValue(properties, null), null);
					}
					else if (member is System.Reflection.FieldInfo)
					{
						((System.Reflection.FieldInfo)member).SetValue(userControl, pi.GetValue(properties, null));
					}
					else
					{
						throw new ArgumentException("There is no property of field with that name on the target control.", pi.Name);
					}
				}
			}

			// The control is rendered into Response.Output at the moment Include is called, not
			// added to the control tree, so it takes no part in later page events.
			using (HtmlTextWriter writer = new HtmlTextWriter(host.Page.Response.Output))
				userControl.RenderControl(writer);
		}
	}
}
