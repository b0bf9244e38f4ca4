/*
 * Tests the rule classes in process, with no site server, since the class is in no collection:
 * URL-to-analytics naming, reading a promotion definition file, formatting phone numbers and
 * postal codes, and looking up a province by id.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace SyriVex.Web.Tests
{
	public class RulesTests
	{
		[Fact]
		public void OmnitureUrlProcessorDropsQueryExtensionAndDefaultPages()
		{
			// The query is dropped, the name is lowercased and the extension is removed. Prop2
			// holds three segments and Prop3 holds four.
			var page = new OmnitureUrlProcessor("/promos/acme/summer/Enter.aspx?step=2");
			Assert.Equal("promos", page.Channel);
			Assert.Equal("promos:acme:summer", page.Prop2);
			Assert.Equal("promos:acme:summer:enter", page.Prop3);
			Assert.Equal("promos:acme:summer:enter", page.PageName);

			// Default and index pages are dropped, so the page name becomes their folder. The
			// leading slash is optional.
			Assert.Equal("promos:acme", new OmnitureUrlProcessor("/promos/acme/default.aspx").PageName);
			Assert.Equal("promos:acme", new OmnitureUrlProcessor("promos/acme/index.html").PageName);
			// A path this deep is expected to throw InvalidOperationException.
			Assert.Throws<InvalidOperationException>(() => new OmnitureUrlProcessor("/1/2/3/4/5/6/7/8/page.aspx"));
		}

		static PromoDefinition Read(string body)
		{
			// The definition must have read the file by the time its constructor returns, because
			// finally deletes the file right after.
			var file = Path.GetTempFileName();
			try
			{
				File.WriteAllText(file, "<promotion id=\"7\">\n" + body + "\n</promotion>");
				return new PromoDefinition(file);
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void PromoDefinitionReadsEachElementAndTrimsLists()
		{
			// The list " QC , NU,, " is expected to come out trimmed, with its empty items
			// dropped.
			var promo = Read("<name>N</name>\n<client>C</client>\n<folder>F</folder>\n<excludedProvinces> QC , NU,, </excludedProvinces>\n"
				+ "<extraFields>Photo ,Receipt</extraFields>\n<againUrl>a.html</againUrl>\n<closedUrl>c.html</closedUrl>\n<thanksUrl>t.html</thanksUrl>\n<endDate>2030-05-01T10:00:00</endDate>");

			Assert.Equal(7, promo.PromoId);
			Assert.Equal(new[] { "N", "C", "F", "a.html", "c.html", "t.html" }, new[] { promo.PromoName, promo.ClientName, promo.FolderName, promo.AgainUrl, promo.ClosedUrl, promo.ThanksUrl });
			Assert.Equal(new[] { "QC", "NU" }, promo.ExcludedProvinces.ToArray());
			Assert.Equal(new[] { "Photo", "Receipt" }, promo.ExtraFields.ToArray());
			Assert.Equal(new DateTime(2030, 5, 1, 10, 0, 0), promo.EndDate);
			// A file with no endDate element gives DateTime.MaxValue.
			Assert.Equal(DateTime.MaxValue, Read("<name>N</name>").EndDate);
		}

		[Fact]
		public void DataFormatterFormatsPhoneAndPostalCodeOfTheRightLength()
		{
			var formatter = new DataFormatter();
			// Ten digits are regrouped with dots; seven digits give an empty string.
			Assert.Equal("416.555.0199", formatter.FormatPhone("(416) 555-0199"));
			Assert.Equal(string.Empty, formatter.FormatPhone("555-0199"));
			// The space is removed; five characters give an empty string.
			Assert.Equal("M5V2T6", formatter.FormatPostalCode("M5V 2T6"));
			Assert.Equal(string.Empty, formatter.FormatPostalCode("M5V 2T"));
		}

		[Fact]
		public void ProvinceGetByIdGivesThatProvince()
		{
			var province = ReferenceData.Provinces.GetById(11);
			Assert.Equal(11, province.ProvinceId);
			Assert.Equal("QC", province.ProvinceAbbreviation);
		}
	}
}
