// Stand-in for the maker's promotion web service client, which can't be had here: the entry data it exchanges.
using System.Collections.Specialized;

namespace SyriVex.Services.Client
{
	public interface IPromoEntry
	{
		NameValueCollection ExtraFields { get; }
	}

	public class PromoEntry : IPromoEntry
	{
		public string PromoId { get; set; }
		public string Email { get; set; }
		public NameValueCollection ExtraFields { get; private set; }

		public PromoEntry()
		{
			ExtraFields = new NameValueCollection();
		}
	}

	public class EntryResponse : IPromoEntry
	{
		public int StatusCode { get; set; }
		public NameValueCollection ValidationErrors { get; private set; }
		public NameValueCollection ExtraFields { get; set; }

		public EntryResponse()
		{
			ValidationErrors = new NameValueCollection();
		}
	}
}
