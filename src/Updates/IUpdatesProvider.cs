/*
 * Declares one asynchronous call that fetches update information, optionally forced.
 */
using System.Threading.Tasks;

namespace Torteza.Updates
{
    public interface IUpdatesProvider
    {
        Task<UpdatesResult> GetUpdatesInfo(bool forced);
    }
}
