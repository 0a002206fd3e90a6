/*
 * Value type carrying only the QueryLocalUser flag, named as in LocalHostConfig.
 */
namespace Torteza.Data;

public struct PartialLocalHostConfigQueryLocalUser
{
  public bool QueryLocalUser { get; set; }
}
