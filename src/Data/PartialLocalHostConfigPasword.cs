/*
 * Value type holding the six listener, password and authentication fields, a subset of those named
 * in LocalHostConfig.
 */
namespace Torteza.Data;

public struct PartialLocalHostConfigPasword
{
  public bool AcceptRfbConnections { get; set; }
  public bool AcceptHttpConnections { get; set; }
  public bool AcceptHttpsConnections { get; set; }
  public string Password { get; set; }
  public bool UseVncAuthentication { get; set; }
  public bool UseLongPassword { get; set; }
}
