/*
 * Carries the service-mode flag and dispatcher for a local host connection; the constructor leaves
 * License null until assigned.
 */
namespace Torteza.Models
{
   using Torteza.Data;

   public record RunLocalHostConnectionRequest
   {
      public bool ServiceMode { get; set; }

      public Dispatcher Dispatcher { get; set; }

      public string License { get; set; }

      public RunLocalHostConnectionRequest(bool serviceMode, Dispatcher dispatcher)
      {
         this.ServiceMode = serviceMode;
         this.Dispatcher = dispatcher;
      }
   }
}
