/*
 * Issues and checks a pair of matching tokens, one in a cookie and one in a hidden form field.
 * Render reuses the token in the per-application cookie, or creates a random one and sets that
 * cookie. It then writes a hidden input holding a serialized copy stamped with the current time
 * and the caller's salt. IsValidToken reads both values back through AntiForgeryDataSerializer and
 * accepts the request only when their random Values match ordinally. Render and IsValidToken must
 * keep deriving the cookie and field names the same way.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Web;

namespace SyriVex.Web
{
	public sealed class AntiForgeryToken
	{
		/// <summary>
		/// One static generator is shared by every call on every request.
		/// </summary>
		static readonly RNGCryptoServiceProvider RandomGenerator = new RNGCryptoServiceProvider();

		//stolen from ASP.Net MVC framework version 2.0.0.0
		static readonly string AntiForgeryTokenFieldName = "__RequestVerificationToken";
		/// <summary>
		/// Sixteen random bytes encode in Base64 as 24 characters ending in "==".
		/// </summary>
		static readonly int TokenLength = 16;

		public DateTime CreationDate { get; set; }
		public string Salt { get; set; }
		public string Value { get; set; }

		/// <summary>
		/// Leaves CreationDate at its default and uses empty strings, so Salt and Value start
		/// non-null.
		/// </summary>
		internal AntiForgeryToken()
		{
			Salt = string.Empty;
			Value = string.Empty;
		}

		/// <summary>
		/// Copies a token so the outgoing field token can take a new date and salt while keeping
		/// the cookie token's Value.
		/// </summary>
		internal AntiForgeryToken(AntiForgeryToken token)
		{
			if (token == null)
				throw new ArgumentNullException("token");

			this.CreationDate = token.CreationDate;
			this.Salt = token.Salt;
			this.Value = token.Value;
		}

		static string Base64EncodeForCookieName(string s)
		{
			// Base64 output can contain '+', '/' and '=', which are swapped for '.', '-' and '_'.
			// For example "/" encodes as "Lw==" and becomes "Lw__".
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(s)).Replace('+', '.').Replace('/', '-').Replace('=', '_');
		}

		static string GenerateRandomTokenString()
		{
			var data = new byte[TokenLength];
			RandomGenerator.GetBytes(data);

			return Convert.ToBase64String(data);
		}

		/// <summary>
		/// A null or empty path gives the bare name used for the form field. A path gives the
		/// cookie name, e.g. "/" yields "__RequestVerificationToken_Lw__".
		/// </summary>
		public static string GetAntiForgeryTokenName(string appPath)
		{
			if (string.IsNullOrEmpty(appPath))
				return AntiForgeryTokenFieldName;

			return AntiForgeryTokenFieldName + "_" + Base64EncodeForCookieName(appPath);
		}

		public static AntiForgeryToken NewToken()
		{
			var token = GenerateRandomTokenString();
			// Salt starts empty here; GetAntiForgeryTokenAndSetCookie then sets it to the caller's
			// salt.
			return new AntiForgeryToken() { CreationDate = DateTime.Now, Salt = string.Empty, Value = token };
		}

		public static string Render(HttpContext context)
		{
			return Render(context, null);
		}

		public static string Render(HttpContext context, string salt)
		{
			return Render(context, salt, null, null);
		}

		public static string Render(HttpContext context, string salt, string domain, string path)
		{
			// This may add a Set-Cookie to the response as a side effect, so it must run before
			// the response headers are sent.
			var cookieToken = GetAntiForgeryTokenAndSetCookie(context, salt, domain, path);

			// The form field name carries no path suffix, unlike the cookie name.
			var fieldName = GetAntiForgeryTokenName(null);

			var builder = new StringBuilder();
			builder.Append("<input type=\"hidden\" ");
			builder.AppendFormat("name=\"{0}\" value=\"{1}\" />", fieldName, cookieToken);

			return builder.ToString();
		}

		public static bool IsValidToken(HttpRequest request)
		{
			var fieldName = GetAntiForgeryTokenName(null);
			var cookieName = GetAntiForgeryTokenName(request.ApplicationPath);

			var requestCookie = request.Cookies[cookieName];

			// A missing or empty cookie fails before the form value is looked at.
			if (requestCookie == null || string.IsNullOrEmpty(requestCookie.Value))
				return false;

			var serializer = new AntiForgeryDataSerializer();
			var cookieToken = serializer.Deserialize(requestCookie.Value);

			string formValue = request.Form[fieldName];

			if (string.IsNullOrEmpty(formValue))
				return false;

			var formToken = serializer.Deserialize(formValue);

			// Only the random Value has to match; CreationDate is not compared.
			if (!string.Equals(cookieToken.Value, formToken.Value, StringComparison.Ordinal))
				return false;

			// A salt mismatch throws instead of returning false, so callers see an exception
			// rather than a rejected request.
			if (!string.Equals(cookieToken.Salt, formToken.Salt, StringComparison.Ordinal))
				throw new ApplicationException("Different Salts");//they should always be the same

			return true;
		}

		static string GetAntiForgeryTokenAndSetCookie(HttpContext context, string salt, string domain, string path)
		{
			AntiForgeryToken token;
			var serializer = new AntiForgeryDataSerializer();
			var cookieName = GetAntiForgeryTokenName(context.Request.ApplicationPath);
			var requestCookie = context.Request.Cookies[cookieName];

			// An existing cookie is reused as is and no new cookie is sent, so the cookie keeps
			// the salt it was created with.
			if (requestCookie != null)
				token = serializer.Deserialize(requestCookie.Value);
			else
			{
				token = NewToken();
				token.Salt = salt;
				var cookieToken = serializer.Serialize(token);
				var newCookie = new HttpCookie(cookieName, cookieToken);
				newCookie.HttpOnly = true;
				// Domain is assigned even when null, while Path is set only when one is given.
				newCookie.Domain = domain;

				if (!string.IsNullOrEmpty(path))
					newCookie.Path = path;

				context.Response.Cookies.Set(newCookie);
			}

			// The field copy shares the cookie's Value but carries the current time and this
			// call's salt.
			var outputToken = new AntiForgeryToken(token);
			outputToken.CreationDate = DateTime.Now;
			outputToken.Salt = salt;

			return serializer.Serialize(outputToken);
		}
	}
}
