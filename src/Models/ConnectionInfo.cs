/*
 * Holds the details of one remote connection for display. The constructor copies the descriptive
 * strings as given and formats the received and sent byte totals into text once, through a
 * SizeToFileSizeStringConverter using the current culture. The per-second rates and update value
 * stay numeric, so the caller formats them.
 */
namespace Torteza.Models
{
   using GlavSoft.UI.WPF.Converters;
   using System.Collections.Concurrent;
   using System.Globalization;

   /// <summary>
   /// As a record, two instances are equal when every property matches, including the already
   /// formatted byte strings.
   /// </summary>
   public record ConnectionInfo
   {
      public string Host { get; set; }

      public string Desktop { get; set; }

      public string Protocol { get; set; }

      public string FullResolution { get; set; }

      public string CurrentDisplayResolution { get; set; }

      public string KeybordLayout { get; set; }

      public string ToConnectionMethod { get; set; }

      public string FromConnectionMethod { get; set; }

      /// <summary>
      /// Holds formatted text, not a count; the raw received total is not kept after construction.
      /// </summary>
      public string RecievedBytes { get; set; }

      public string SentBytes { get; set; }

      /// <summary>
      /// Unlike the totals, this stays a raw nullable number.
      /// </summary>
      public ulong? RecievedBytesPerSecond { get; set; }

      public ulong? SentBytesPerSecond { get; set; }

      public double? Updates { get; set; }

      public ConnectionInfo(
         string host, 
         string desktop, 
         string protocol, 
         string fullResolution, 
         string currentDisplayResolution, 
         string keybordLayout, 
         string toConnectionMethod, 
         string fromConnectionMethod, 
         ulong? recievedBytes, 
         ulong? sentBytes, 
         ulong? recievedBytesPerSecond, 
         ulong? sentBytesPerSecond, 
         double? updates
      )
      {
         this.Host = host;
         this.Desktop = desktop;
         this.Protocol = protocol;
         this.FullResolution = fullResolution;
         this.CurrentDisplayResolution = currentDisplayResolution;
         this.KeybordLayout = keybordLayout;
         this.ToConnectionMethod = toConnectionMethod;
         this.FromConnectionMethod = fromConnectionMethod;
         // Assigning RecievedBytes or SentBytes later bypasses this converter, and a later culture
         // change does not reformat them.
         SizeToFileSizeStringConverter sizeToFileSizeStringConverter = new SizeToFileSizeStringConverter();
         // The "as string" cast yields null rather than throwing if the converter returns a
         // non-string.
         this.RecievedBytes = sizeToFileSizeStringConverter.Convert(recievedBytes, typeof(string), null, CultureInfo.CurrentCulture) as string;
         this.SentBytes = sizeToFileSizeStringConverter.Convert(sentBytes, typeof(string), null, CultureInfo.CurrentCulture) as string;
         this.RecievedBytesPerSecond = recievedBytesPerSecond;
         this.SentBytesPerSecond = sentBytesPerSecond;
         this.Updates = updates;
      }
   }
}
