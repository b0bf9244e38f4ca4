/*
 * Drives the site's entry page over HTTP with the shared client from SiteFixture. Post first loads
 * Default.aspx to collect its hidden fields. It then posts them back as a multipart form, with the
 * email and any named files added. The shared client does not follow redirects, so the outcome of
 * an entry is read from the 302 status and its Location. Stored uploads are looked for by their
 * unique file names in the folder that Files names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace SyriVex.Web.Tests
{
	[Collection("site")]
	public class EntryPageTests
	{
		static readonly string Files = Path.Combine(SiteFixture.Site, "App_Data", "Files", "example", "promo");
		readonly HttpClient client;

		public EntryPageTests(SiteFixture site)
		{
			client = site.Client;
		}

		//the hidden fields of the page, as a browser posts them back
		Dictionary<string, string> Fields(string url)
		{
			var page = client.GetStringAsync(url).Result;
			// Matches only hidden inputs whose name comes right after the type and whose value
			// follows later in the tag. Values are HTML-decoded so they post back as the page
			// meant them, e.g. "&amp;" becomes "&". A repeated name makes ToDictionary throw.
			return Regex.Matches(page, "<input type=\"hidden\" name=\"([^\"]+)\"[^>]*value=\"([^\"]*)\"").Cast<Match>()
				.ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
		}

		HttpResponseMessage Post(string email, string token, params string[] files)
		{
			var fields = Fields("Default.aspx");
			// In the WebForms postback convention this makes the post look as if the Submit
			// control raised it.
			fields["__EVENTTARGET"] = "Submit";
			fields["Email"] = email;
			// An empty token keeps the page's token as is. Any other text is put in front of it,
			// e.g. "x" with "abc" gives "xabc", so it no longer matches. Null drops the field.
			if (token != null)
				fields["__RequestVerificationToken"] = token + fields["__RequestVerificationToken"];
			else
				fields.Remove("__RequestVerificationToken");

			var form = new MultipartFormDataContent();
			foreach (var field in fields)
				form.Add(new StringContent(field.Value), field.Key);
			foreach (var file in files)
				form.Add(new ByteArrayContent(Encoding.ASCII.GetBytes(file)), file.Split('-')[0], file);

			return client.PostAsync("Default.aspx", form).Result;
		}

		static string Unique(string name)
		{
			// The "N" format writes the Guid as 32 hex digits with no hyphens, so the hyphen added
			// here is the only one and Split('-')[0] gives back name.
			return name + "-" + Guid.NewGuid().ToString("N") + ".jpg";
		}

		static void AssertRedirect(string page, HttpResponseMessage response)
		{
			Assert.Equal(HttpStatusCode.Found, response.StatusCode);
			// EndsWith accepts both an absolute and a relative Location.
			Assert.EndsWith(page, response.Headers.Location.ToString());
		}

		[Fact]
		public void PageShowsPromotionTokenRulesAndAnalytics()
		{
			// A fresh client carries none of the shared client's cookies, so this is a first
			// visit, on which the token cookie is expected to be set.
			var response = new HttpClient { BaseAddress = client.BaseAddress }.GetAsync("Default.aspx").Result;
			var page = response.Content.ReadAsStringAsync().Result;

			Assert.Contains("var promo_definition = {", page);
			Assert.Contains("<input type=\"hidden\" name=\"__RequestVerificationToken\" value=\"", page);
			Assert.Contains(response.Headers.GetValues("Set-Cookie"), c => c.StartsWith("__RequestVerificationToken_"));
			Assert.Contains("Official rules of the Acme's Summer Photo Contest.", page);
			Assert.Contains("s.channel = 'promos';", page);
		}

		[Fact]
		public void EntryStoresThePhotoAndRefusesTheSameEmailAgain()
		{
			var email = Guid.NewGuid() + "@example.com";
			var photo = Unique("Photo");

			// The first entry with this email goes to the thanks page; a second one with the same
			// email goes to the again page.
			AssertRedirect("/thanks.html", Post(email, "", photo));
			Assert.True(File.Exists(Path.Combine(Files, photo)));
			AssertRedirect("/again.html", Post(email, "", Unique("Photo")));
		}

		[Fact]
		public void EntryCancelledWithoutPhotoAndRefusedWithoutValidToken()
		{
			var email = Guid.NewGuid() + "@example.com";

			// With no files posted, the page comes back with status 200 and the photo message
			// instead of redirecting.
			var cancelled = Post(email, "");
			Assert.Equal(HttpStatusCode.OK, cancelled.StatusCode);
			Assert.Contains("A photo is required.", cancelled.Content.ReadAsStringAsync().Result);
			// A token with "x" put in front and a missing token are both expected to end in status
			// 500.
			Assert.Equal(HttpStatusCode.InternalServerError, Post(email, "x", Unique("Photo")).StatusCode);
			Assert.Equal(HttpStatusCode.InternalServerError, Post(email, null, Unique("Photo")).StatusCode);

			//none of these stored an entry
			var photo = Unique("Photo");
			var receipt = Unique("Receipt");
			// The same email is then accepted, and the photo and the receipt are each stored under
			// their own field.
			AssertRedirect("/thanks.html", Post(email, "", photo, receipt));
			Assert.True(File.Exists(Path.Combine(Files, photo)));
			Assert.True(File.Exists(Path.Combine(Files, receipt)));
		}

		[Fact]
		public void PromotionPastItsEndDateRedirectsToItsClosedPage()
		{
			// The page is run from a uniquely named copy, so the changed Promotion.xml affects
			// only this copy. Its end date in 2001 is already past, and the redirect is expected
			// inside the copy's folder.
			var folder = "closed-" + Guid.NewGuid().ToString("N");
			var copy = Path.Combine(SiteFixture.Site, folder);
			Directory.CreateDirectory(Path.Combine(copy, "Scripts"));
			try
			{
				File.Copy(Path.Combine(SiteFixture.Site, "Default.aspx"), Path.Combine(copy, "Default.aspx"));
				var promotion = File.ReadAllText(Path.Combine(SiteFixture.Site, "Scripts", "Promotion.xml"));
				// Without a singleline option, . stops at a line break, so this matches only an
				// endDate element written on one line.
				File.WriteAllText(Path.Combine(copy, "Scripts", "Promotion.xml"), Regex.Replace(promotion, "<endDate>.*</endDate>", "<endDate>2001-01-01T00:00:00</endDate>"));

				AssertRedirect("/" + folder + "/closed.html", client.GetAsync(folder + "/Default.aspx").Result);
			}
			finally
			{
				// Deletes the copy recursively, even when an assertion above failed.
				Directory.Delete(copy, true);
			}
		}
	}
}
