/*
 * Serves province reference data fetched from PromoService whenever it is absent from ObjectCache
 * and then stored there. Filtering and lookup by id both run over that cached sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyriVex.Services.Client;

namespace SyriVex.Web
{
	public class ReferenceData
	{
		public static class Provinces
		{
			static readonly string CACHEKEY = "cached-provinces";

			public static IEnumerable<IProvince> GetAll()
			{
				IEnumerable<IProvince> provinces;

				if(!ObjectCache.Instance.TryGetValue<IEnumerable<IProvince>>(CACHEKEY, out provinces))
				{
					var response = PromoService.Instance.GetProvincesResponse(null);
					// Select is deferred, so the cache holds a lazy projection over response.Items
					// rather than a materialized list.
					provinces = response.Items.Select(p => (IProvince)p);
					ObjectCache.Instance.Add(CACHEKEY, provinces);
				}

				return provinces;
			}

			public static IEnumerable<IProvince> GetFiltered(string excludeFilter)
			{
				// excludeFilter is a comma-separated list of abbreviations or names, trimmed and
				// lowercased; for example "ON, quebec" drops provinces matching "on" or "quebec".
				// Null or blank entries exclude nothing.
				var excludedProvinces = (excludeFilter ?? string.Empty).Split(',');
				var filter = excludedProvinces.Select(s => s.Trim().ToLower()).Where(s => s.Length > 0);
				var provinces = GetAll();

				foreach (var province in provinces)
					if (!filter.Contains(province.ProvinceAbbreviation.ToLower()) &&
						!filter.Contains(province.ProvinceName.ToLower()))
						yield return province;
			}

			public static IProvince GetById(int provinceId)
			{
				// First throws InvalidOperationException when no province has the id.
				return GetAll().Where(p => p.ProvinceId == provinceId).First();
			}
		}
	}
}
