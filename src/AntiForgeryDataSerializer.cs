/*
 * Turns an anti-forgery token into a protected string and back, using the ASP.NET page state
 * formatter. Once per app domain, a throwaway Page is run against a request built from the current
 * request's URL, with view state MAC on and encryption set to always. A private PageStatePersister
 * subclass is used only to reach that page's StateFormatter. Serialize packs salt, value and
 * creation date into a Triplet, and Deserialize unpacks the same three slots in the same order.
 */
using System;
using System.Linq;
using System.IO;
using System.Linq.Expressions;
using System.Web;
using System.Web.UI;

namespace SyriVex.Web
{
	//stealing from ASP.Net MVC v2.0.0.0
	//size/cost concerns prevent referencing full framework.

	internal class AntiForgeryDataSerializer
	{
		static class FormatterGenerator
		{
			/// <summary>
			/// Built once, when the type is first used, so HttpContext.Current must be non-null
			/// then: the first serializer has to be created inside a request.
			/// </summary>
			public static readonly Func<IStateFormatter> GetFormatter = TokenPersister.CreateFormatterGenerator();

			private sealed class TokenPersister : PageStatePersister
			{
				private TokenPersister(Page page) : base(page) { }

				public static Func<IStateFormatter> CreateFormatterGenerator()
				{
					var response = new HttpResponse(TextWriter.Null);
					var request = new HttpRequest("DummyFile.aspx", HttpContext.Current.Request.Url.ToString(), "__EVENTTARGET=true&__VIEWSTATEENCRYPTED=true");
					var httpContext = new HttpContext(request, response);
					var page = new Page();
					page.EnableViewStateMac = true;
					page.ViewStateEncryptionMode = ViewStateEncryptionMode.Always;
					// Running the page lifecycle applies the MAC and encryption settings before
					// the formatter is taken from it.
					page.ProcessRequest(httpContext);

					return () => new TokenPersister(page).StateFormatter;
				}

				/// <summary>
				/// Load and Save throw because this persister exists only for its StateFormatter.
				/// </summary>
				public override void Load()
				{
					throw new NotSupportedException();
				}

				public override void Save()
				{
					throw new NotSupportedException();
				}
			}
		}

		private IStateFormatter Formatter { get; set; }

		public AntiForgeryDataSerializer()
		{
			Formatter = FormatterGenerator.GetFormatter();
		}

		public virtual string Serialize(AntiForgeryToken token)
		{
			if (token == null)
				throw new ArgumentNullException("token");

			var triple = new Triplet();
			triple.First = token.Salt;
			triple.Second = token.Value;
			triple.Third = token.CreationDate;

			return Formatter.Serialize(triple);
		}

		public virtual AntiForgeryToken Deserialize(string serializedToken)
		{
			if (String.IsNullOrEmpty(serializedToken))
				throw new ArgumentNullException("serializedToken");

			// A payload that isn't a Triplet fails this cast, and a null third slot fails the
			// DateTime unboxing.
			var triple = (Triplet)Formatter.Deserialize(serializedToken);

			return new AntiForgeryToken()
			{
				Salt = (string)triple.First ?? string.Empty,
				Value = (string)triple.Second,
				CreationDate = (DateTime)triple.Third
			};
		}
	}
}
