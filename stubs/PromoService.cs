// Stand-in for the maker's promotion web service, which can't be had here: entries are kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace SyriVex.Services.Client
{
	public class PromoService
	{
		public static readonly PromoService Instance = new PromoService();

		static readonly object EntryKey = new object();
		static readonly string[,] Provinces =
		{
			{ "Alberta", "AB" }, { "British Columbia", "BC" }, { "Manitoba", "MB" }, { "New Brunswick", "NB" },
			{ "Newfoundland and Labrador", "NL" }, { "Northwest Territories", "NT" }, { "Nova Scotia", "NS" },
			{ "Nunavut", "NU" }, { "Ontario", "ON" }, { "Prince Edward Island", "PE" }, { "Quebec", "QC" },
			{ "Saskatchewan", "SK" }, { "Yukon", "YT" }
		};

		readonly List<PromoEntry> entries = new List<PromoEntry>();

		//the entry of this request, which the plug-ins may add to before it is sent
		public IPromoEntry CreateEntryData(HttpRequest request)
		{
			var entry = new PromoEntry { PromoId = request.Form["PromoId"], Email = request.Form["Email"] };

			foreach (var field in (request.Form["ExtraFields"] ?? string.Empty).Split(',').Select(s => s.Trim()).Where(s => s.Length > 0))
				entry.ExtraFields[field] = request.Form[field];

			HttpContext.Current.Items[EntryKey] = entry;
			return entry;
		}

		public EntryResponse CreateEntryResponse(HttpRequest request)
		{
			var entry = HttpContext.Current.Items[EntryKey] as PromoEntry ?? (PromoEntry)CreateEntryData(request);
			var response = new EntryResponse { ExtraFields = entry.ExtraFields };

			lock (entries)
			{
				if (string.IsNullOrEmpty(entry.Email))
					response.ValidationErrors["Email"] = "An email address is required.";
				else if (entries.Any(e => e.PromoId == entry.PromoId && string.Equals(e.Email, entry.Email, StringComparison.OrdinalIgnoreCase)))
					response.ValidationErrors["EntryService"] = "Too many entries for this email address.";
				else
					entries.Add(entry);
			}

			response.StatusCode = response.ValidationErrors.Count == 0 ? 200 : 400;
			return response;
		}

		public ProvincesResponse GetProvincesResponse(object request)
		{
			var items = new List<Province>();
			for (int i = 0; i < Provinces.GetLength(0); i++)
				items.Add(new Province { ProvinceId = i + 1, ProvinceName = Provinces[i, 0], ProvinceAbbreviation = Provinces[i, 1] });

			return new ProvincesResponse { Items = items };
		}
	}
}
