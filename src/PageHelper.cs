/*
 * Tells whether a control raised the current postback by comparing the posted __EVENTTARGET with
 * its UniqueID, ignoring case; non-postback requests give false.
 */
using System;
using System.Web.UI;

namespace SyriVex.Web
{
	public static class PageHelper
	{
		public static bool CausedPostback(this Control control)
		{
			if (!control.Page.IsPostBack)
				return false;

			string eventTarget = control.Page.Request.Form["__EVENTTARGET"] ?? string.Empty;
			return eventTarget.ToLower() == control.UniqueID.ToLower();
		}
	}
}
