/*
 * Adapts a native data channel, addressed by a long descriptor in rtcadapter.dll, to a
 * non-seekable Stream whose only working I/O is the Begin/End pair. BeginRead polls until data
 * arrives, BeginWrite sends in one call, and both finish before returning an already-completed
 * SynchronousAsyncResult whose End method rethrows any stored failure. Every descriptor call runs
 * under one lock, and a disposed flag checked under that lock stops reads and writes once Dispose
 * has begun closing the channel. LoadStreamInfo separately turns the native connection report into
 * proxy, firewall or local labels.
 */
#nullable enable
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Torteza.Exceptions;

namespace Torteza.Extensions
{
    public class WebRTCStream : Stream
    {
        private readonly ILogger Logger = LogManager.GetLogger("WebRTCStream");
        private const string dllPath = "rtcadapter.dll";

        /// <summary>
        /// All imports use cdecl and marshal strings as ANSI; bool parameters and returns marshal
        /// as 4-byte Win32 BOOL by default.
        /// </summary>
        [DllImport(dllPath, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int PeerDisconnect(string remoteId);

        [DllImport(dllPath, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int PeerSendBuffer(string remoteId, string channelId, byte[] data, ulong size);

        [DllImport(dllPath, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int PeerRecvBuffer(string remoteId, string channelId, [In, Out] byte[] data, ulong size, bool blocking);

        [DllImport(dllPath, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int PeerGetDataAvailable(string remoteId, string channelId);

        [DllImport(dllPath, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        static extern int PeerGetConnectionInfo(string remoteId, [In, Out] byte[] data, ulong size);

        [DllImport(dllPath, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool DataChannelIsOpen(string remoteId, string channelId);


        [DllImport(dllPath, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool AvCheck(string url, string license, string remoteId);
        /// <summary>
        /// Hands the native AvCheck call to WebRTCStreamFactory.ExecuteTask and awaits its result.
        /// </summary>
        public static async Task<bool> AvCheckAsync(string url, string license, string remoteId)
        {
            return await WebRTCStreamFactory
                .ExecuteTask(() => AvCheck(url, license, remoteId));
        }

        [DllImport(dllPath, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern long Write(long Id, byte[] data, ulong size);

        /// <summary>
        /// Bound to the native export Read under a different managed name, so the ReadNative
        /// overload can pass a raw pointer to a position inside the caller's buffer.
        /// </summary>
        [DllImport(dllPath, EntryPoint = "Read", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe long ReadNative(long Id, byte* data, ulong size, bool blocking);

        [DllImport(dllPath, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern long Available(long Id);

        [DllImport(dllPath, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern long Close(long Id);

        [DllImport(dllPath, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern long Info(long remoteId, byte[] data, ulong size);

        [DllImport(dllPath, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsOpen(long Id);

        /// <summary>
        /// Volatile.Read lets another thread see the disposed flag without taking the lock.
        /// </summary>
        public override bool CanRead => Volatile.Read(ref _disposed) == 0;
        public override bool CanSeek => false;
        public override bool CanWrite
        {
            get
            {
                // Queried from native code under the lock on every call, so it turns false when
                // the channel closes from the other side as well as after Dispose.
                lock (_nativeCallGate)
                {
                    return _isOpen = _disposed == 0 && IsOpenNative();
                }
            }
        }
        public override bool CanTimeout => false;
        public override int ReadTimeout
        {
            get { throw new NotSupportedException("not_supported"); }
            set { throw new NotSupportedException("not_supported"); }
        }
        public override int WriteTimeout
        {
            get { throw new NotSupportedException("not_supported"); }
            set { throw new NotSupportedException("not_supported"); }
        }
        public virtual bool DataAvailable
        {
            get { throw new NotSupportedException("not_supported"); }
        }
        public override long Length
        {
            get { throw new NotSupportedException("net_noseek"); }
        }
        public override long Position
        {
            get { throw new NotSupportedException("net_noseek"); }
            set { throw new NotSupportedException("net_noseek"); }
        }

        /// <summary>
        /// Serializes every descriptor call this class makes, so a read, a write, an open check and
        /// the close never overlap on one descriptor.
        /// </summary>
        private readonly object _nativeCallGate = new();
        private string _localConnectionType = "";
        private string _remoteConnectionType = "";

        private bool _isOpen = false;
        /// <summary>
        /// Running totals of bytes returned by BeginRead and accepted by BeginWrite.
        /// </summary>
        public ulong Recieved = 0;
        public ulong Sent = 0;


        /// <summary>
        /// Native handle passed to every descriptor-based import.
        /// </summary>
        private long _descriptor = 0;
        public WebRTCStream(string id, string localId, long descriptor)
        {
            _remoteId = id;
            _disposed = 0;
            _inRead = 0;
            _inWrite = 0;
            _localId = localId;
            _descriptor = descriptor;
        }

        public long DisconnectPeer()
        {
            Logger.Debug($"DisconnectPeer remoteId: {_remoteId}, descriptor: {_descriptor}");
            lock (_nativeCallGate)
            {
                return CloseNative();
            }
        }

        /// <summary>
        /// The only points where descriptor calls reach the DLL, so a derived class can override
        /// them to drive the stream without the native library; callers in this class hold
        /// _nativeCallGate while calling them.
        /// </summary>
        protected virtual bool IsOpenNative() => IsOpen(_descriptor);
        protected virtual long CloseNative() => Close(_descriptor);
        protected virtual long WriteNative(byte[] data, ulong size) => Write(_descriptor, data, size);
        protected virtual unsafe long ReadNative(byte[] buffer, int offset, ulong size, bool blocking)
        {
            // fixed pins the array so the garbage collector cannot move it while native code
            // writes through the pointer, and adding offset lets native code fill the caller's
            // slice directly.
            fixed (byte* pBuffer = buffer)
            {
                return ReadNative(_descriptor, pBuffer + offset, size, blocking);
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("net_noseek");
        }

        /// <summary>
        /// Synchronous Read and Write are not supported, so callers must use BeginRead/EndRead and
        /// BeginWrite/EndWrite.
        /// </summary>
        public override int Read([In, Out] byte[] buffer, int offset, int size)
        {
            throw new NotSupportedException("Read not implemented");
        }

        public override void Write(byte[] buffer, int offset, int size)
        {
            throw new NotSupportedException("Write not implemented");
        }

        private string _remoteId;
        private string _localId;
        /// <summary>
        /// These flags are ints holding 0 or 1 so that Interlocked.Exchange can test and set each
        /// of them in one step.
        /// </summary>
        private int _disposed;
        private int _inRead;
        private int _inWrite;

        protected override void Dispose(bool disposing)
        {
            Logger.Debug("Dispose remoteId: " + _remoteId + " " + _localId);
            // Only the first call gets past this check; later calls, including the finalizer's,
            // return here.
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
            {
                return;
            }

            // The flag is set before DisconnectPeer takes the lock, so a reader or writer waiting
            // on the gate sees it and stops instead of calling native code on a closed descriptor.
            // A nonzero result only logs a warning, and exceptions are logged but never rethrown,
            // because this also runs from the finalizer.
            try
            {
                long result = DisconnectPeer();
                if (result == 0)
                {
                    Logger.Debug($"Peer disconnected. RemoteId: {_remoteId}, descriptor: {_descriptor}");
                }
                else
                {
                    Logger.Warn($"Peer disconnect returned {result}. RemoteId: {_remoteId}, descriptor: {_descriptor}");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "error disconnect peer");
            }

        }

        /// <summary>
        /// Stream.Dispose() calls this override, which goes straight to Dispose(false) rather than
        /// to the base Close, so GC.SuppressFinalize is not called; the finalizer later sees
        /// _disposed set and returns.
        /// </summary>
        public override void Close()
        {
            Close(10);
        }

        public void Close(int timeout)
        {
            Dispose(false);
        }

        ~WebRTCStream()
        {
            Dispose(false);
        }

        public override IAsyncResult BeginRead(byte[] buffer, int offset, int size, AsyncCallback? callback, object? state)
        {
            // Allows one outstanding read: a second BeginRead before EndRead throws, and EndRead
            // clears the flag.
            if (Interlocked.Exchange(ref _inRead, 1) != 0)
            {
                throw new InvalidOperationException("BeginRead without EndRead");
            }

            Exception? exception = null;
            int bytesRead = 0;

            ThrowIfDisposed();

            // A zero or negative size skips the native side and completes with 0 bytes.
            if (size > 0)
            {
                // Polls for a single byte without blocking and sleeps 5 ms after each empty poll.
                // It stops when data arrives, when the stream is disposed, or when native code
                // reports end or failure, so the calling thread stays blocked while the channel is
                // idle.
                while (bytesRead == 0 && exception == null)
                {
                    long check;
                    lock (_nativeCallGate)
                    {
                        // Checked under the lock so a native read never runs after Dispose has
                        // begun; the exception is stored in the result and thrown from EndRead.
                        if (_disposed != 0)
                        {
                            exception = new ObjectDisposedException(GetType().FullName);
                            break;
                        }

                        check = ReadNative(buffer, offset, 1, false);
                    }

                    // -1 ends the wait with 0 bytes and no exception, which Stream consumers treat
                    // as end of stream; any other negative code becomes an IOException.
                    if (check == -1)
                    {
                        break;
                    }

                    if (check < 0)
                    {
                        exception = new IOException($"DataChannel read failed with native code {check}. Descriptor: {_descriptor}");
                        break;
                    }

                    bytesRead = checked((int)check);

                    if (bytesRead == 0)
                        Thread.Sleep(5);
                }

                // Once one byte is in, a second non-blocking read takes whatever else is queued,
                // up to the rest of size, placing it at offset + bytesRead. A zero or negative
                // result here is dropped, and the single byte is still returned. Example: size
                // 4096, first poll returns 1, extra read returns 300, so EndRead returns 301.
                if (bytesRead > 0 && size - bytesRead > 0)
                {
                    lock (_nativeCallGate)
                    {
                        if (_disposed == 0)
                        {
                            long extraRead = ReadNative(buffer, offset + bytesRead, (ulong)(size - bytesRead), false);
                            if (extraRead > 0)
                                bytesRead += checked((int)extraRead);
                        }
                    }
                }
            }

            this.Recieved += (ulong)bytesRead;

            // The callback runs on this thread before BeginRead returns.
            SynchronousAsyncResult asyncResult = exception == null
                ? new SynchronousAsyncResult(bytesRead, state)
                : new SynchronousAsyncResult(exception, state, isWrite: false);
            callback?.Invoke(asyncResult);
            return asyncResult;
        }

        public override int EndRead(IAsyncResult asyncResult)
        {
            // Clears the read flag; if no BeginRead was pending the old value was 0, and this
            // throws.
            if (Interlocked.Exchange(ref _inRead, 0) != 1)
            {
                throw new InvalidOperationException("EndRead without BeginRead");
            }
            return SynchronousAsyncResult.EndRead(asyncResult);
        }

        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int size, AsyncCallback? callback, object? state)
        {
            if (Interlocked.Exchange(ref _inWrite, 1) != 0)
            {
                throw new InvalidOperationException("BeginWrite without EndWrite");
            }

            ThrowIfDisposed();

            long check;
            lock (_nativeCallGate)
            {
                // Checked again because Dispose may have run between the first check and taking
                // the gate.
                ThrowIfDisposed();
                // A closed channel produces a failed result instead of a throw, so the IOException
                // reaches the caller through EndWrite.
                if (!IsOpenNative())
                {
                    SynchronousAsyncResult errorResult = new SynchronousAsyncResult(
                        new IOException("DataChannel write error, not connected"),
                        state,
                        isWrite: true);
                    callback?.Invoke(errorResult);
                    return errorResult;
                }

                byte[] nativeBuffer;
                // The marshaller passes a byte[] starting at index 0, so a nonzero offset means
                // copying the slice into its own array. With offset 0 the original buffer is
                // passed, and native code reads its first size bytes.
                if (offset == 0)
                {
                    nativeBuffer = buffer;
                }
                else
                {
                    nativeBuffer = new byte[size];
                    Buffer.BlockCopy(buffer, offset, nativeBuffer, 0, size);
                }

                check = WriteNative(nativeBuffer, (ulong)size);
            }

            Exception? exception = null;
            int bytesSent = 0;

            // A negative native code becomes an IOException for EndWrite; otherwise the count goes
            // into Sent, and the success result does not carry it.
            if (check < 0)
            {
                exception = new IOException($"DataChannel write failed with native code {check}. Descriptor: {_descriptor}");
            }
            else
            {
                bytesSent = checked((int)check);
                Sent += (ulong)bytesSent;
            }

            SynchronousAsyncResult asyncResult = exception == null
                ? new SynchronousAsyncResult(state)
                : new SynchronousAsyncResult(exception, state, isWrite: true);
            callback?.Invoke(asyncResult);
            return asyncResult;
        }

        public override void EndWrite(IAsyncResult asyncResult)
        {
            if (Interlocked.Exchange(ref _inWrite, 0) != 1)
            {
                throw new InvalidOperationException("EndWrite without BeginWrite");
            }
            SynchronousAsyncResult.EndWrite(asyncResult);
        }

        // Stream performs unnecessary Flush on Dispose
        public override void Flush()
        {
        }

        public override Task FlushAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("net_noseek");
        }

        private void ThrowIfDisposed()
        {
            if (_disposed != 0)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
        }

        public void LoadStreamInfo()
        {
            try
            {
                // Both labels start as "error", so a failure anywhere below, which is caught and
                // logged, leaves them that way.
                _localConnectionType = "error";
                _remoteConnectionType = "error";

                byte[] buffer = new byte[1000];
                // Native code fills the 1000-byte buffer with the connection report, which is
                // decoded as UTF-8 JSON.
                Info(_descriptor, buffer, (ulong)buffer.Length);

                string info = Encoding.UTF8.GetString(buffer);

                PeerInfo peerInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<PeerInfo>(info);
                // A mismatch with the expected local id is only logged; the labels are still set
                // from the reported data.
                if (peerInfo.localId != _localId)
                    Logger.Error("Alarm! Real peer localId: " + peerInfo.localId + ", supposed: " + _localId);

                // ICE candidate types: relay means traffic through a TURN relay (proxy), srflx and
                // prflx are addresses seen through NAT (firewall), and anything else, including
                // host or a missing type, counts as local.
                switch (peerInfo.localCandidate.type)
                {
                    case "relay":
                        _localConnectionType = "proxy";
                        break;
                    case "prflx":
                    case "srflx":
                        _localConnectionType = "firewall";
                        break;
                    default:
                        _localConnectionType = "local";
                        break;
                }

                switch (peerInfo.remoteCandidate.type)
                {
                    case "relay":
                        _remoteConnectionType = "proxy";
                        break;
                    case "prflx":
                    case "srflx":
                        _remoteConnectionType = "firewall";
                        break;
                    default:
                        _remoteConnectionType = "local";
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "error reading steram info");
            }
        }

        public string RemoteConnectionType => _remoteConnectionType;

        public string LocalConnectionType => _localConnectionType;

        private struct DataChannelDescription
        {
            public string remotePeerId;
            public string dataChannelLabel;
            public bool offeror;
        }

        private struct PeerInfo
        {
            public string localId;

            public Candidate localCandidate;
            public string remoteId;
            public Candidate remoteCandidate;

        }

        /// <summary>
        /// Field names match the JSON keys of each candidate in the report, which Newtonsoft fills
        /// by name.
        /// </summary>
        struct Candidate
        {
            public string address;
            public string ip_family;
            public uint port;
            public string transportType;
            public string type;
        }; // candidate

        /// <summary>
        /// IAsyncResult for work that has already finished when Begin returns. The wait handle is
        /// created on first request in the signaled state, so waiting never blocks. Each result
        /// holds either a byte count or a captured exception, plus whether it came from a write.
        /// </summary>
        internal class SynchronousAsyncResult : IAsyncResult
        {
            private readonly object? _stateObject;
            private readonly bool _isWrite;

            private ManualResetEvent? _waitHandle;
            private ExceptionDispatchInfo? _exceptionInfo;
            private bool _endXxxCalled;
            private int _bytesRead;

            public bool IsCompleted => true;
            public WaitHandle AsyncWaitHandle =>
                LazyInitializer.EnsureInitialized(ref _waitHandle, () => new ManualResetEvent(initialState: true));
            public object? AsyncState => _stateObject;
            public bool CompletedSynchronously => true;
            public int BytesRead => _bytesRead;

            internal SynchronousAsyncResult(int bytesRead, object? asyncStateObject)
            {
                _bytesRead = bytesRead;
                _stateObject = asyncStateObject;
            }

            internal SynchronousAsyncResult(object? asyncStateObject)
            {
                _stateObject = asyncStateObject;
                _isWrite = true;
            }

            /// <summary>
            /// ExceptionDispatchInfo keeps the original stack trace when the End method rethrows.
            /// </summary>
            internal SynchronousAsyncResult(Exception ex, object? asyncStateObject, bool isWrite)
            {
                _exceptionInfo = ExceptionDispatchInfo.Capture(ex);
                _stateObject = asyncStateObject;
                _isWrite = isWrite;
            }

            /// <summary>
            /// Rejects foreign results, write results and a second End call on the same result;
            /// otherwise it rethrows the stored failure or returns the count.
            /// </summary>
            internal static int EndRead(IAsyncResult asyncResult)
            {
                if (asyncResult is not SynchronousAsyncResult ar)
                {
                    throw new IOException("WrongAsyncResult");
                }
                // A write result passed to EndRead is also marked as ended, so a later EndWrite on
                // it throws EndWriteCalledTwice.
                if (ar._isWrite)
                {
                    ar._endXxxCalled = true;
                    throw new IOException("WrongAsyncResult");
                }
                if (ar._endXxxCalled)
                {
                    throw new IOException("EndReadCalledTwice");
                }
                ar._endXxxCalled = true;

                ar._exceptionInfo?.Throw();
                
                return ar._bytesRead;
            }

            internal static void EndWrite(IAsyncResult asyncResult)
            {
                if (asyncResult is not SynchronousAsyncResult ar)
                {
                    throw new IOException("WrongAsyncResult");
                }
                if (!ar._isWrite)
                {
                    ar._endXxxCalled = true;
                    throw new IOException("WrongAsyncResult");
                }
                if (ar._endXxxCalled)
                {
                    throw new IOException("EndWriteCalledTwice");
                }
                ar._endXxxCalled = true;
                ar._exceptionInfo?.Throw();
            }
        }
    }
}
