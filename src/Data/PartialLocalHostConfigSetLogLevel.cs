/*
 * Value type carrying only LogLevel, an int named as in LocalHostConfig.
 */
using System.Windows;
using Torteza.Properties;

namespace Torteza.Data;

public struct PartialLocalHostConfigSetLogLevel
{
  public int LogLevel { get; set; }
}
