using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;

namespace SyriVex.Web
{
  /// <summary>
  /// Formats raw request URLs into the flavor Omniture prefers
  /// </summary>
  public class OmnitureUrlProcessor
  {
    #region Fields

    //fields denote names assumed to be from default pages (temporary until their policy on default page name appears)
    private static string[] DefaultPageNames = { "default", "index" };

    #endregion
    #region Instantiation

    /// <summary>
    /// Processes the request of this page to make it Omniture-friendly
    /// </summary>
    public OmnitureUrlProcessor( HttpRequest request )
      : this( request.Path )
    {
    }

    /// <summary>
    /// Processes the current virtual path to make it Omniture-friendly
    /// </summary>
    public OmnitureUrlProcessor( string virtualPath )
    {
      //checks
      if ( string.IsNullOrEmpty( virtualPath ) )
      {
        // An empty string also throws here, not only null.
        throw new ArgumentNullException( "virtualPath" );
      }

      // Leading slashes are removed so that the first segment becomes the channel rather than an
      // empty string.
      RequestPath = virtualPath.TrimStart( new char[] { '/' } );

      //and take off end stuff even if it has ?var=value after it
      if ( RequestPath.Contains( "?" ) )
      {
        // Anything from the first "?" onward is dropped so that a query string never reaches the
        // hierarchy names.
        RequestPath = RequestPath.Substring(0, RequestPath.IndexOf("?") );
      }

      ProcessUrlAndSetProperties();
    }

    #endregion

    #region Raw request

    /// <summary>
    /// Raw virtual path stripped of beginning "/" chars
    /// </summary>
    public string RequestPath { get; private set; }

    #endregion

    #region Properties

    /// <summary>
    /// Name of the first hierarchy
    /// </summary>
    public string Channel { get; private set; }
    /// <summary>
    /// Name of the second hierarchy
    /// </summary>
    public string Prop1 { get; private set; }
    /// <summary>
    /// Name of the third hierarchy
    /// </summary>
    public string Prop2 { get; private set; }
    /// <summary>
    /// Name of the fourth hierarchy
    /// </summary>
    public string Prop3 { get; private set; }
    /// <summary>
    /// Name of the fifth hierarchy
    /// </summary>
    public string Prop22 { get; private set; }
    /// <summary>
    /// Name of the sixth hierarchy
    /// </summary>
    public string Prop23 { get; private set; }
    /// <summary>
    /// Name of the seventh hierarchy
    /// </summary>
    public string Prop24 { get; private set; }
    /// <summary>
    /// Name of the end hierarchy, normally is the name of the page
    /// </summary>
    public string PageName { get; private set; }

    #endregion

    #region Helpers

    #region ProcessUrlAndSetProperties

    /// <summary>
    /// Example: "/products/tv/index.aspx?x=1" gives the segments "products", "tv", "". That yields
    /// channel "products" and "products:tv" for prop1 through pageName.
    /// </summary>
    private void ProcessUrlAndSetProperties()
    {
      // "products/" splits into "products" and an empty segment, and "/" alone into a single empty
      // segment, which leaves every property empty. Only the text after the last dot is treated as
      // the extension, so "a.b.aspx" becomes "a.b".
      string[] requestHierarchies = RequestPath.Split( new char[] { '/' } );

      //short circuit remove file extension if there is one
      if ( requestHierarchies.Last().Contains( "." ) )
      {
        //removes that ".aspx" thing from the end
        requestHierarchies[ requestHierarchies.Length - 1 ] = requestHierarchies.Last().Substring( 0, requestHierarchies.Last().LastIndexOf( "." ) );
      }

      //if it is a default page name then SKIP it, since it is only the directory name that really counts
      if ( DefaultPageNames.Contains( requestHierarchies.Last().ToLower() ) )
      {
        // Default names are compared after lower-casing, so "Index.aspx" matches too. Blanking the
        // segment makes the directory path carry through to PageName.
        requestHierarchies[ requestHierarchies.Length - 1 ] = string.Empty;
      }

      //must have eight hierarchies, if not then must add to it
      string[] omnitureHierarchies = new string[] { "", "", "", "", "", "", "", "" };

      // More than eight segments cannot be mapped and throw. Exactly eight fill every slot,
      // including PageName.
      if ( requestHierarchies.Length > omnitureHierarchies.Length )
      {
        throw new InvalidOperationException( "There are not enough hierarchies available to report this URL to omniture" );
      }

      //first fill the omniture hierarchies with the request hierarchies
      for ( int i = 0; i < requestHierarchies.Length; i++ )
      {
        omnitureHierarchies[ i ] = requestHierarchies[ i ];
      }

      //then fill in the rest of the array with the left hierarchy + ":" + LAST part (so the hierarchies get joined)
      for ( int j = 1; j < omnitureHierarchies.Length; j++ )
      {
        // This must run left to right, because each slot is prefixed with its neighbour's
        // already-joined value. "a/b/c" gives "a", "a:b", "a:b:c". Empty slots copy the previous
        // value, and a segment that already contains ":" is kept without a prefix.
        omnitureHierarchies[ j ] = EnsureProperty( omnitureHierarchies[ j ], omnitureHierarchies[ j - 1 ] );
      }

      //set the properties
      Channel = omnitureHierarchies[ 0 ].ToLower();
      // Values are lower-cased only here, after joining.
      Prop1 = omnitureHierarchies[ 1 ].ToLower();
      Prop2 = omnitureHierarchies[ 2 ].ToLower();
      Prop3 = omnitureHierarchies[ 3 ].ToLower();
      Prop22 = omnitureHierarchies[ 4 ].ToLower();
      Prop23 = omnitureHierarchies[ 5 ].ToLower();
      Prop24 = omnitureHierarchies[ 6 ].ToLower();
      PageName = omnitureHierarchies[ 7 ].ToLower();
    }

    /// <summary>
    /// Ensures that the given hierarchy prop has the correct prefix if it (prop) is empty it uses the prefixValue as the value of the hierarchy
    /// </summary>
    private string EnsureProperty( string prop, string prefixValue )
    {
      string safeHierarchyName = prop;
      if ( string.IsNullOrEmpty( prop ) )
      {
        safeHierarchyName = prefixValue;
      }
      else if ( !prop.Contains( ":" ) )
      {
        safeHierarchyName = prefixValue + ":" + prop;
      }

      return safeHierarchyName;
    }

    #endregion

    #endregion

    #region Rendering routines

    /// <summary>
    /// Renders the processed results of this instance to the given response
    /// </summary>
    public void Render( HttpResponse response )
    {
      using ( HtmlTextWriter w = new HtmlTextWriter( response.Output ) )
      {
        w.AddAttribute( HtmlTextWriterAttribute.Type, "text/javascript" );
        w.RenderBeginTag( HtmlTextWriterTag.Script );
          w.Write( ToString() );
        w.RenderEndTag();
      }
    }

    /// <summary>
    /// Makes javascript string assignments for the omniture variables based upon the request path (virtual file path set by this built to control url renames)
    /// </summary>
    /// <returns>Javascript code</returns>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();

      // Encoding keeps quotes and line breaks in the values from ending the single-quoted
      // JavaScript literals.
      sb.AppendFormat( "s.channel = '{0}';{1}", HttpUtility.JavaScriptStringEncode( Channel ), Environment.NewLine );
      sb.AppendFormat( "s.prop1 = '{0}';{1}", HttpUtility.JavaScriptStringEncode( Prop1 ), Environment.NewLine );
      sb.AppendFormat( "s.prop2 = '{0}';{1}", HttpUtility.JavaScriptStringEncode( Prop2 ), Environment.NewLine );
      sb.AppendFormat( "s.prop3 = '{0}';{1}", HttpUtility.JavaScriptStringEncode( Prop3 ), Environment.NewLine );
      sb.AppendFormat( "s.prop22 = '{0}';{1}", HttpUtility.JavaScriptStringEncode( Prop22 ), Environment.NewLine );
      sb.AppendFormat( "s.prop23 = '{0}';{1}", HttpUtility.JavaScriptStringEncode( Prop23 ), Environment.NewLine );
      sb.AppendFormat( "s.prop24 = '{0}';{1}", HttpUtility.JavaScriptStringEncode( Prop24 ), Environment.NewLine );
      sb.AppendFormat( "s.pageName = '{0}';{1}", HttpUtility.JavaScriptStringEncode( PageName ), Environment.NewLine );

      // This needs a current HTTP context. Local requests get the variable assignments but not the
      // s.t() call or its document.write.
      if ( !HttpContext.Current.Request.IsLocal )
      {
        sb.AppendFormat( "var s_code = s.t();{0}if (s_code) document.write(s_code);", Environment.NewLine );
      }

      return sb.ToString();
    }

    #endregion

  }
}
