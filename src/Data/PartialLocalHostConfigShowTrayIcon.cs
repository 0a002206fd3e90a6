/*
 * Value type carrying only the ShowTrayIcon flag, named as in LocalHostConfig.
 */
using System.Windows;
using Torteza.Properties;

namespace Torteza.Data;

public struct PartialLocalHostConfigShowTrayIcon
{
  public bool ShowTrayIcon { get; set; }
}
