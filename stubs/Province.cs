// Stand-in for the maker's promotion web service client, which can't be had here: its reference data.
using System.Collections.Generic;

namespace SyriVex.Services.Client
{
	public interface IProvince
	{
		int ProvinceId { get; }
		string ProvinceName { get; }
		string ProvinceAbbreviation { get; }
	}

	public class Province : IProvince
	{
		public int ProvinceId { get; set; }
		public string ProvinceName { get; set; }
		public string ProvinceAbbreviation { get; set; }
	}

	public class ProvincesResponse
	{
		public List<Province> Items { get; set; }
	}
}
