// Stand-in for the maker's poll web service, which can't be had here: the polls are read from the
// site's App_Data/Polls.xml and the votes are counted in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml.Linq;

namespace SyriVex.Services.Client
{
	public class PollResponse
	{
		public int PollId { get; set; }
	}

	public class PollService
	{
		public static readonly PollService Instance = new PollService();

		//the rating of each vote, by answer; null where the rating value is not a number
		readonly Dictionary<int, List<double?>> votes = new Dictionary<int, List<double?>>();

		readonly Lazy<XDocument> polls = new Lazy<XDocument>(() => XDocument.Load(Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data", "Polls.xml")));

		public PollResponse CastVoteResponse(int responseId, string ratingValue)
		{
			var answer = polls.Value.Descendants("answer").FirstOrDefault(a => (int)a.Attribute("id") == responseId);

			if (answer == null)
				throw new ArgumentException("Unknown poll answer", "responseId");

			double rating;
			lock (votes)
			{
				if (!votes.ContainsKey(responseId))
					votes[responseId] = new List<double?>();
				votes[responseId].Add(double.TryParse(ratingValue, NumberStyles.Float, CultureInfo.InvariantCulture, out rating) ? rating : (double?)null);
			}

			return new PollResponse { PollId = (int)answer.Parent.Attribute("id") };
		}

		public string GetPollReport(int pollId)
		{
			var poll = polls.Value.Descendants("poll").First(p => (int)p.Attribute("id") == pollId);
			var report = new XElement("poll", new XAttribute("id", pollId));

			lock (votes)
			{
				foreach (var answer in poll.Elements("answer"))
				{
					int id = (int)answer.Attribute("id");
					List<double?> cast;
					if (!votes.TryGetValue(id, out cast))
						cast = new List<double?>();

					report.Add(new XElement("answer",
						new XAttribute("id", id),
						new XAttribute("text", answer.Value),
						new XAttribute("votes", cast.Count),
						new XAttribute("average", cast.Average() ?? 0)));
				}
			}

			return report.ToString();
		}
	}
}
