/*
 * Stores one server address in normalized URI form. The Address setter runs NormalizeUrl, which
 * adds the wss scheme when none is given and port 443 when Uri finds no port, and the getter
 * strips trailing slashes. ToString gives a short form that leaves out the scheme and port when
 * they match those defaults. FullAddress keeps the scheme and drops only a default port.
 */
using System;
using System.Linq;

namespace Torteza.Data;

public record Dispatcher
{
  private string _address = "";
  private static int _defaultPort = 443;
  private static string _defaultScheme = "wss";

  public Dispatcher(string host)
  {
    Address = host;
  }

  public Dispatcher()
  {

  }

  public static Uri NormalizeUrl(string input, string defaultCommutator)
  {
    if (string.IsNullOrWhiteSpace(input))
      input = defaultCommutator;
    input = input.Trim();

    input = input.Replace("::", ":"); // Иначе порт будет определяться неправильно

    if (!input.Contains("://"))
    {
      input = $"{_defaultScheme}://" + input;
    }

    // A port of -1 means Uri found no explicit port and knows no default for the scheme; only in
    // that case is :443 appended and the string parsed again.
    var uri = new Uri(input);

    if ((uri.Port != -1)) return uri;

    input = input + $":{_defaultPort}";

    uri = new Uri(input);
    return uri;
  }
  public string Address
  {
    get => _address.TrimEnd('/');
    set
    {
      var u = NormalizeUrl(value, ""); // Если строка пустая, то "" - не устанавливать по умолчанию, будет ошибка
      _address = u.ToString();
    }
  }
  public override string ToString()
  {
    if (string.IsNullOrEmpty(Address)) return "";

    var uri = new Uri(this.Address);
    var result = uri.Host.ToString();
    if (uri.Scheme != _defaultScheme) result = (uri.Scheme).ToString() + "://" + result;
    if (uri.Port != _defaultPort) result = result + ":" + uri.Port.ToString();
    return result ?? "";
  }
  public string FullAddress
  {
    get
    {
      if (string.IsNullOrEmpty(Address)) return "";
      var uri = new Uri(this.Address);
      var result = uri.ToString();
      // When the port is 443, the result is rebuilt from scheme, strong authority and path,
      // unescaped, with any trailing slash removed.
      if (uri.Port == _defaultPort) result = uri.GetComponents(UriComponents.Scheme | UriComponents.StrongAuthority | UriComponents.PathAndQuery, UriFormat.SafeUnescaped).TrimEnd('/');
      return result;
    }
  }
  /// <summary>
  /// Each call builds a new instance from the resource string, so callers never share a preset
  /// object.
  /// </summary>
  public static Dispatcher DemoDispatcher()
  {
    return new Dispatcher(Properties.Resources.CommutatorDemo);
  }
  public static Dispatcher TrialDispatcher()
  {
    return new Dispatcher(Properties.Resources.CommutatorTrial);
  }
  public static Dispatcher ProdDispatcher()
  {
    return new Dispatcher(Properties.Resources.CommutatorProd);
  }
}
