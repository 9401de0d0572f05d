/*
 * Event data carrying the file name for an image export request.
 */
using System;

namespace AGATHA_ResultViews.PcaGraph
{
   public class RequestExportImageEventArgs : EventArgs
   {
      public string FileName { get; set; }

      public RequestExportImageEventArgs()
      {
      }
   }
}
