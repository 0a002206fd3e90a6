/*
 * Pairs a remote host with its creation and connection times. Clone copies the host through
 * RemoteHost.Clone, so RemoteHost must not be null. ToTrace gives a short log form with only Id
 * and Created, such as {Id: 5, Created: ...}.
 */
using NLog;
using Prism.Mvvm;
using System;
using Torteza.Views;
using RemoteCore.Viewer.Core;
using System.Windows;
using Torteza.Logging;

namespace Torteza.Data;

public class RemoteHostSession
{
  public int Id { get; set; }
  public RemoteHost RemoteHost { get; set; }
  public DateTime Created { get; set; }
  public DateTime Connected { get; set; }
  public RemoteHostSession Clone()
  {
    return new RemoteHostSession()
    {
      Id = Id,
      RemoteHost = RemoteHost.Clone(),
      Created = Created,
      Connected = Connected
    };
  }
  public string ToTrace() => $"{{{nameof(Id)}: {Id}, {nameof(Created)}: {Created}}}";
}
