/*
 * Calls the site's .cpn handlers (scripts, omniture, xmldata and vote) over HTTP with the shared
 * fixture client. Get asserts status 200 before returning the body, so a failing handler stops the
 * test there. Refused requests are expected as status 500.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Xml.Linq;
using Xunit;

namespace SyriVex.Web.Tests
{
	[Collection("site")]
	public class HandlerTests
	{
		readonly HttpClient client;

		public HandlerTests(SiteFixture site)
		{
			client = site.Client;
		}

		string Get(string url)
		{
			var response = client.GetAsync(url).Result;
			Assert.Equal(HttpStatusCode.OK, response.StatusCode);
			return response.Content.ReadAsStringAsync().Result;
		}

		[Fact]
		public void ScriptsCombinesSiteFilesAndEmbeddedScriptsInOrder()
		{
			// js names a file of the site and res: names an embedded script. The range check
			// passes only when the site file's text is found and lies before the embedded marker.
			// A missing marker gives -1, which makes the range empty.
			var response = client.GetAsync("scripts.cpn?js=/Scripts/site.js&res:placeholder.js").Result;
			var text = response.Content.ReadAsStringAsync().Result;

			Assert.Equal("text/javascript", response.Content.Headers.ContentType.MediaType);
			Assert.InRange(text.IndexOf("var site_ready = true;"), 0, text.IndexOf("// Stands for the library's embedded scripts"));
		}

		[Fact]
		public void OmnitureGivesTheHierarchiesOfThePathAndRefusesNoPath()
		{
			// The path is split into a channel and nested props, each joined by colons, with the
			// extension dropped from the page name.
			var text = Get("omniture.cpn?p=/promos/acme/summer/enter.aspx");

			Assert.Contains("s.channel = 'promos';", text);
			Assert.Contains("s.prop1 = 'promos:acme';", text);
			Assert.Contains("s.prop2 = 'promos:acme:summer';", text);
			Assert.Contains("s.pageName = 'promos:acme:summer:enter';", text);
			Assert.Contains("s.prop1 = 'promos:mom\\u0027s';", Get("omniture.cpn?p=/promos/mom's/enter.aspx"));
			// A request with no p parameter is expected to fail with status 500.
			Assert.Equal(HttpStatusCode.InternalServerError, client.GetAsync("omniture.cpn").Result.StatusCode);
		}

		[Fact]
		public void PromotionScriptHoldsTheValuesOfTheFile()
		{
			var text = Get("xmldata.cpn?data=promotion_script&path=~/Scripts/Promotion.xml");

			Assert.Contains("var promo_definition = {", text);
			Assert.Contains("id: 1001,", text);
			// The name is escaped the same way as in the omniture script.
			Assert.Contains("name: 'Acme\\u0027s Summer Photo Contest',", text);
			Assert.Contains("excludedProvinces: 'QC,NU',", text);
			Assert.Contains("extraFields: 'Photo,Receipt',", text);
			Assert.Contains("thanks: 'thanks.html',", text);
		}

		[Fact]
		public void ProvincesLeaveOutThoseExcludedByAbbreviationOrName()
		{
			// The exclude list mixes an abbreviation with a name and has a space after the comma.
			// Of the 13 provinces, 11 are expected to remain.
			var names = XDocument.Parse(Get("xmldata.cpn?exclude=QC, Nunavut")).Root.Elements("province").Select(p => (string)p.Attribute("name")).ToList();

			Assert.Equal(11, names.Count);
			Assert.DoesNotContain("Quebec", names);
			Assert.DoesNotContain("Nunavut", names);
			Assert.Equal(13, XDocument.Parse(Get("xmldata.cpn")).Root.Elements("province").Count());
		}

		[Fact]
		public void VoteCountsEachVoteWithItsAverageAndRefusesGetAndUnknownAnswers()
		{
			XElement answer = null;
			// Casts ratings 2 and 5 for answer 13 and keeps the report from the last response,
			// which should give an average of (2 + 5) / 2 = 3.5. The count of 2 holds only if no
			// other vote for answer 13 was cast since the site started.
			foreach (var rating in new[] { "2", "5" })
			{
				var response = client.PostAsync("vote.cpn", new FormUrlEncodedContent(new Dictionary<string, string> { { "opt", "13" }, { "rv", rating } })).Result;
				answer = XDocument.Parse(response.Content.ReadAsStringAsync().Result).Root.Elements("answer").Single(a => (string)a.Attribute("id") == "13");
			}

			Assert.Equal("City", (string)answer.Attribute("text"));
			Assert.Equal(2, (int)answer.Attribute("votes"));
			Assert.Equal(3.5, (double)answer.Attribute("average"));
			// A GET, and a POST for the unknown answer 99, are both expected to fail with status
			// 500.
			Assert.Equal(HttpStatusCode.InternalServerError, client.GetAsync("vote.cpn").Result.StatusCode);
			var unknown = new FormUrlEncodedContent(new Dictionary<string, string> { { "opt", "99" }, { "rv", "1" } });
			Assert.Equal(HttpStatusCode.InternalServerError, client.PostAsync("vote.cpn", unknown).Result.StatusCode);
		}
	}
}
