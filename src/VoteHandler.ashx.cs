/*
 * Handles a posted vote: reads the option id and rating from the form, casts the vote through
 * PollService, then writes that poll's updated report back as XML.
 */
using System;
using System.Web;

using SyriVex.Services.Client;

namespace SyriVex.Web
{
  public class VoteHandler :IHttpHandler
  {
    #region IHttpHandler Members

    public bool IsReusable
    {
      get
      {
        // The handler keeps no fields, so one instance can serve many requests.
        return true;
      }
    }

    public void ProcessRequest( HttpContext context )
    {
      if (context.Request.RequestType.ToLower() != "post")
      {
        throw new ApplicationException("GET method not supported");
      }

      int responseId = 0;
      string ratingValue = context.Request.Form[ "rv" ] ?? string.Empty;
      // A missing or unparsable opt leaves responseId at 0, which is still passed on to
      // CastVoteResponse.
      int.TryParse(context.Request.Form["opt"], out responseId);

      PollResponse response = PollService.Instance.CastVoteResponse( responseId, ratingValue );
      string updatedResults = PollService.Instance.GetPollReport( response.PollId );

      context.Response.Clear();
      context.Response.ContentType = "text/xml";
      context.Response.ContentEncoding = context.Request.ContentEncoding;
      context.Response.Write( updatedResults.Replace("ï»¿", "" ));
      context.Response.Flush();
    }

    #endregion

  }
}
