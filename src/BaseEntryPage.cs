/*
 * Base page for promotion entry forms. OnInit sends visitors to the closed page once the
 * promotion's end date has passed, then starts an empty plugin list. Derived pages fill Plugins
 * and call SubmitEntry. SubmitEntry optionally checks the anti-forgery token and builds entry
 * data. Plugins then pre-process it in order, and the first one that cancels raises EntryCancelled
 * and stops the submit. The response comes from the override or from PromoService. Every plugin
 * post-processes it, and the status and validation keys then pick EntrySucceeded or EntryFailed.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.ComponentModel;
using System.Security;
using SyriVex.Services.Client;

namespace SyriVex.Web
{
	public abstract class BaseEntryPage : BasePromotionPage
	{
		private static readonly string CANCEL_EVENT_KEY = "EntryCancelled";

		/// <summary>
		/// The handler list is looked up with one static string instance, so adds, removes and
		/// lookups all hit the same entry.
		/// </summary>
		private EventHandlerList Events { get; set; }

		public bool ValidateAntiForgeryToken { get; set; }
		public List<BaseEntryPlugin> Plugins { get; private set; }

		protected BaseEntryPage()
		{
			this.Events = new EventHandlerList();
		}

		public event EventHandler<EntryEventArgs> EntryCancelled
		{
			add { this.Events.AddHandler(CANCEL_EVENT_KEY, value); }
			remove { this.Events.RemoveHandler(CANCEL_EVENT_KEY, value); }
		}

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			if (DateTime.Now > base.Promotion.EndDate)
				RedirectToClosedPage();

			// The list is replaced here, so derived pages must add plugins after calling
			// base.OnInit.
			this.Plugins = new List<BaseEntryPlugin>();
		}

		protected virtual void SubmitEntry()
		{
			if (ValidateAntiForgeryToken && !AntiForgeryToken.IsValidToken(Request))
			{
				throw new SecurityException("Invalid anti-forgery token");
			}

			var entryData = PromoService.Instance.CreateEntryData(Request);

			if (!PreProcess(entryData))
				return;

			var serviceResponse = CreateEntryResponse(Request);

			// A null from the overridable hook falls back to the shared service.
			if (serviceResponse == null)
				serviceResponse = PromoService.Instance.CreateEntryResponse(Request);

			for (int i = 0; i < Plugins.Count; i++)
				Plugins[i].PostProcess(Response, serviceResponse);

			if (serviceResponse.StatusCode == 200)
				EntrySucceeded(serviceResponse);
			else
			{
                // The keys are checked in order: if both EntryService and EndDate hold errors, the
                // failure is TooManyEntries. If neither does, it is Exception.
                if (!String.IsNullOrEmpty(serviceResponse.ValidationErrors["EntryService"]))
                {
                    EntryFailed(serviceResponse, EntryFailureType.TooManyEntries);
                    return;
                }

                if (!String.IsNullOrEmpty(serviceResponse.ValidationErrors["EndDate"]))
                {
                    EntryFailed(serviceResponse, EntryFailureType.Closed);
                    return;
                }

				EntryFailed(serviceResponse, EntryFailureType.Exception);
			}
		}

		protected virtual EntryResponse CreateEntryResponse(HttpRequest request)
		{
			return null;
		}

		protected virtual void RedirectToClosedPage()
		{
			Response.Redirect(Promotion.ClosedUrl, true);
		}

		protected void OnEntryCancelled(BaseEntryPlugin plugin, IPromoEntry entry)
		{
			EventHandler<EntryEventArgs> handler = this.Events[CANCEL_EVENT_KEY] as EventHandler<EntryEventArgs>;

			if (handler != null)
			{
				handler(plugin, new EntryEventArgs(entry));
			}
		}

		/// <summary>
		/// Stops at the first cancelling plugin, so the plugins after it never see the entry.
		/// </summary>
		private bool PreProcess(IPromoEntry entryData)
		{
			bool ok = true;
			for (int i = 0; i < Plugins.Count; i++)
			{
				CancelEventArgs e = new CancelEventArgs();
				Plugins[i].PreProcess(Request, entryData, e);
				if (e.Cancel)
				{
					OnEntryCancelled(Plugins[i], entryData);
					ok = false;
					break;
				}
			}

			return ok;
		}


		protected abstract void EntrySucceeded(IPromoEntry entryData);
		protected abstract void EntryFailed(IPromoEntry entryData, EntryFailureType type);
	}
}
