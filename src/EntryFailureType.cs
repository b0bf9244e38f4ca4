using System;
using System.Web;

namespace SyriVex.Web
{
  /// <summary>
  /// Enum for the failures of entries
  /// </summary>
  public enum EntryFailureType { TooManyEntries, Closed, Exception }
}
