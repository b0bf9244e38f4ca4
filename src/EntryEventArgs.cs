using System;
using SyriVex.Services.Client;

namespace SyriVex.Web
{
  /// <summary>
  /// Supplies the entry data as part of the event arguments
  /// </summary>
  public class EntryEventArgs : EventArgs
  {
    /// <summary>
    /// Wraps the entry for event handlers. The setter is private, so the entry cannot be replaced
    /// after construction.
    /// </summary>
    public EntryEventArgs( IPromoEntry entry )
    {
      Entry = entry;
    }

    /// <summary>
    /// Gets or sets the entry container for the event arguments
    /// </summary>
    public IPromoEntry Entry { get; private set; }

  }
}
