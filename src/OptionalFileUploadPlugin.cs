/*
 * Makes an entry's file upload optional: pre-processing skips a missing or empty posted file,
 * otherwise runs the upload, cancels the entry when it fails and records the stored file name.
 */
using System.Web;
using System.ComponentModel;
using SyriVex.Services.Client;
using System.IO;

namespace SyriVex.Web
{
  public class OptionalFileUploadPlugin : RequiredFileUploadPlugin
  {
    /// <summary>
    /// Instantiates the upload to the proper location, which doesn't depend on web.config settings
    /// </summary>
    public OptionalFileUploadPlugin(string site, string application, string subdir, string postField, bool autoRename, bool overwrite )
      : base( site, application, subdir, postField, autoRename, overwrite )
    {
    }

    public override void PreProcess( HttpRequest request, IPromoEntry entryData, CancelEventArgs e )
    {
      var file = request.Files[ PostField ];
      if ( file == null || file.ContentLength == 0 )
      {
        return;
      }

      // A false result from ProcessUpload cancels the event.
      e.Cancel = !ProcessUpload( file );  
      
      if ( !e.Cancel )
      {
        // Only the file name, without its directory, goes into ExtraFields.
        entryData.ExtraFields[ PostField ] = Path.GetFileName( FileLocation );
      }
    }

  }
}
