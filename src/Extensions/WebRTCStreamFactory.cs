using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Torteza.Extensions
{
    /// <summary>
    /// Opens data channels through the native rtcadapter library, whose calls block, so each one
    /// runs on the thread pool.
    /// </summary>
    public static class WebRTCStreamFactory
    {
        private const string DataChannelLabel = "rfb";

        /// <summary>
        /// Returns the descriptor of the opened data channel, or a code of zero or less.
        /// </summary>
        [DllImport("rtcadapter.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern long Open(string url, string license, string localId, string remoteId, string label);

        public static Task<T> ExecuteTask<T>(Func<T> func) => Task.Run(func);

        public static async Task<WebRTCStream> OpenAsync(string url, string license, string remoteId)
        {
            var localId = Guid.NewGuid().ToString("N");
            var descriptor = await ExecuteTask(() => Open(url, license, localId, remoteId, DataChannelLabel));
            if (descriptor <= 0)
                throw new IOException($"The data channel to {remoteId} could not be opened. Native code: {descriptor}");
            return new WebRTCStream(remoteId, localId, descriptor);
        }
    }
}
