/*
 * Describes a saved remote host as a bindable object, although only ThumbnailData raises change
 * notifications. Clone copies every property and gives Settings its own shallow copy through a
 * with expression, while the thumbnail byte array stays shared by reference. ToString prefers the
 * hyphenated connection id, then the alias, then the address.
 */
using LiteDB;
using Prism.Mvvm;
using System.Windows;
using Torteza.Converters;

namespace Torteza.Data;

public class RemoteHost : BindableBase
{
  private byte[] _thumbnailData;

  public int Id { get; set; }
  public string Alias { get; set; }
  public string Address { get; set; } = null;
  public uint? ConnectionId { get; set; }
  public string Password { get; set; } = null;
  public RemoteHostSettings Settings { get; set; } = new RemoteHostSettings();
  public string RemoteDesktopName { get; set; } = null;
  public byte[] ThumbnailData
  {
    get => _thumbnailData;
    set => SetProperty(ref _thumbnailData, value);
  }
  public RemoteHost Clone()
  {
    return new RemoteHost()
    {
      Id = Id,
      Alias = Alias,
      ConnectionId = ConnectionId,
      Address = Address,
      Password = Password,
      Settings = Settings == null ? null : Settings with { },
      ThumbnailData = ThumbnailData,
      RemoteDesktopName = RemoteDesktopName
    };
  }
  public override string ToString()
  {
    if (ConnectionId.HasValue)
      return Converters.Converters.ToHyphenString(ConnectionId.Value.ToString());
    var addr = Address ?? "";
    // An alias that is null or only whitespace falls back to the address, and a null address
    // yields an empty string.
    return (string.IsNullOrWhiteSpace(Alias) ? addr : Alias) ?? "";
  }
}
