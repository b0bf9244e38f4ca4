/*
 * Defines the two hooks an entry plugin implements: PreProcess sees the request and entry data and
 * may cancel through the CancelEventArgs, and PostProcess sees the response and service result.
 */
using System.Web;
using SyriVex.Services.Client;

namespace SyriVex.Web
{
	public abstract class BaseEntryPlugin
	{
		public abstract void PreProcess(HttpRequest request, IPromoEntry entryData, System.ComponentModel.CancelEventArgs e);
		public abstract void PostProcess(HttpResponse response, EntryResponse serviceResponse);
	}
}
