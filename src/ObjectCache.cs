/*
 * Wraps the ASP.NET runtime cache: a lookup succeeds only when the stored object has the asked
 * type, else the value is default.
 */
using System.Web;

namespace SyriVex.Web
{
	public class ObjectCache
	{
		public static readonly ObjectCache Instance = new ObjectCache();

		public bool TryGetValue<T>(string key, out T value)
		{
			object cached = HttpRuntime.Cache[key];
			value = cached is T ? (T)cached : default(T);
			return cached is T;
		}

		public void Add(string key, object value)
		{
			HttpRuntime.Cache.Insert(key, value);
		}
	}
}
