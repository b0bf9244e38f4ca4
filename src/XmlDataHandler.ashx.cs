/*
 * Answers HTTP requests by switching on the case-insensitive "data" parameter: "promotion_script"
 * returns a promotion definition as JavaScript, and any other value returns an XML list of
 * provinces. Both branches write into the response that ProcessRequest clears first and flushes
 * last.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;

namespace SyriVex.Web
{
  /// <summary>
  /// Centralized handler that returns XML data.  Expects specific params.  Should not be used outside of system
  /// 
  /// Params:
  /// data = promotion_script, path = virtual path of the promotion file: the promotion as javascript.
  /// any other data value, exclude = filter: a list of provinces.
  /// </summary>
  public class XmlDataHandler : IHttpHandler
  {
    #region IHttpHandler Members

    public bool IsReusable
    {
      get
      {
        // The handler keeps no instance state, so one instance can serve many requests.
        return true;
      }
    }

    public void ProcessRequest( HttpContext context )
    {
      context.Response.Clear();
      context.Response.ContentEncoding = context.Request.ContentEncoding;
      context.Response.ContentType = "text/xml";

      // A missing "data" parameter becomes an empty string, which falls to the default case, so a
      // bare request returns provinces.
      string queryType = ( context.Request.Params[ "data" ] ?? "" ).ToLower();

      switch ( queryType )
      {
        case "promotion_script":
          RenderPromotion( context, context.Request.Params[ "path" ] );
          break;

          default:
          RenderProvinces( context.Response, context.Request.Params[ "exclude" ] ); 
          break;


      }

      context.Response.Flush();
    }

    private void RenderProvinces( HttpResponse response, string excludeFilter )
    {
      StringBuilder sb = new StringBuilder();
      sb.Append( "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>" );
      sb.Append( "<provinces>" );
      // A missing "exclude" parameter arrives as null and is replaced with an empty filter here.
      foreach ( var p in ReferenceData.Provinces.GetFiltered( excludeFilter ?? string.Empty ) )
      {
        sb.AppendFormat( "<province id=\"{0}\" name=\"{1}\" value=\"{2}\" />",
        p.ProvinceId,
        p.ProvinceName,
        p.ProvinceAbbreviation );
      }

      sb.Append( "</provinces>" );

      response.Write( sb.ToString() );
    }

    private void RenderPromotion( HttpContext context, string virtualPathToPromoFile )
    {
      // Clearing again and resetting the content type replaces the text/xml type set in
      // ProcessRequest.
      context.Response.Clear();
      context.Response.ContentEncoding = context.Request.ContentEncoding;
      context.Response.ContentType = "text/javascript";

      // MapPath turns the virtual path into a physical file path before the definition is built.
      var def = new PromoDefinition( context.Server.MapPath( virtualPathToPromoFile ) );
      context.Response.Write( def.ToString() );
    }

    #endregion
  }
}
