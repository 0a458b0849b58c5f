/*
 * Wraps an IPv4 TCP socket driven by the Begin/End asynchronous pattern. Connect builds a fresh
 * socket, raises the Connection status and blocks up to ten seconds for OnConnected, which marks
 * the client Connected and starts a receive loop. OnReceiveFinish gathers chunks in a
 * BufferCollector, raises OnReceive once the socket reports no more available bytes, then re-arms
 * itself. Disconnect, send and receive failures and OnDisconnected all end in ReleaseConnection,
 * which disposes the socket, clears the buffers and reports Disconnected. Callbacks carry the
 * socket they began on, so a late callback of an old socket leaves a newer connection alone.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using EasySocketNet.Arguments;
using EasySocketNet.Data;
using EasySocketNet.Utils;

namespace EasySocketNet
{
    public class TcpClient : ITcpClient
    {
        public event EventHandler<ClientStatusArgs> OnChangeStatus;
        public event EventHandler<ReceivedArgs> OnReceive;

        public object Tag { get; set; }
        public int DefaultReceiveBufferSize { get; set; }
        public int DefaultSendBufferSize { get; set; }
        public int DefaultReceiveTimeout { get; set; }
        public int DefaultSendTimeout { get; set; }
        public ClientStatusType Status => mStatus;
        /// <summary>
        /// Null whenever no socket exists, before the first Connect and after each release.
        /// </summary>
        public EndPoint RemoteEndPoint => mSocket?.RemoteEndPoint;

        #region 私有欄位
        /// <summary>
        /// Reused for every BeginReceive; Connect's callback sizes it to DefaultReceiveBufferSize,
        /// and release shrinks it to an empty array.
        /// </summary>
        private byte[] mTempBuffer;
        /// <summary>
        /// Holds chunks of one burst of reads until the socket has nothing more available, then is
        /// emptied after delivery or on release.
        /// </summary>
        private BufferCollector mDataBlockCollector;
        private Socket mSocket;
        /// <summary>
        /// Written from socket callback threads and read from caller threads, hence volatile.
        /// </summary>
        volatile private ClientStatusType mStatus = ClientStatusType.Disconnected;
        private bool mIsDebug;
        /// <summary>
        /// Serialises the socket-checked release so two callbacks cannot release the same
        /// connection at once.
        /// </summary>
        private readonly object mReleaseLock = new object();
        private bool mIsDisposed = false;
        #endregion

        /// <summary>
        /// Exceptions thrown by OnReceive handlers are swallowed here, so the receive loop still
        /// clears the collector and re-arms.
        /// </summary>
        private void OnReceived(byte[] Buffer)
        {
            try
            {
                OnReceive?.Invoke(this, new ReceivedArgs(RemoteEndPoint, Buffer));
            }
            catch (Exception ex)
            {
                if (mIsDebug) {
                    Debug.WriteLine("取得接收數據時發生錯誤。" + "\r\n" + ex.Message);
                }
            }
        }
        /// <summary>
        /// Reports whatever mStatus holds at the moment of the call; handler exceptions are
        /// swallowed so teardown continues.
        /// </summary>
        private void OnChanged()
        {
            // 執行狀態事件觸發 ( 即使接收到錯誤 , 仍要觸發 , 允許使用者重新連線 )
            try
            {
                OnChangeStatus?.Invoke(this, new ClientStatusArgs(mStatus));
            }
            catch (Exception ex)
            {
                if (mIsDebug) {
                    Debug.WriteLine("取得移除連線並觸發離線事件時發生錯誤。" + "\r\n" + ex.Message);
                }
            }
        }

        /// <summary>
        /// 同步連線 To the remote.
        /// </summary>
        /// <param name="host">The Host address, can is ip address or domain name.</param>
        /// <param name="port">The Host address port.</param>
        public void Connect(string host, int port)
        {
            // Accepted ports run from 1 to 65535; zero and negatives fail the first range check.
            if (string.IsNullOrWhiteSpace(host)) { throw new ArgumentNullException("怎麼可以少給目標地址的參數"); }
            if (port < 1) { throw new ArgumentOutOfRangeException("port的可用範圍是0~65535"); }
            if (port > 65535) { throw new ArgumentOutOfRangeException("port的可用範圍是0~65535"); }
            // 如果上次並沒有將線路關閉
            if (mStatus != ClientStatusType.Disconnected) { return; }
            try
            {
                // A socket left over from an earlier connection is disposed before a new one is
                // built, and the field is nulled even if disposal throws.
                if (mSocket != null)
                {
                    try
                    {
                        mSocket.Dispose();
                    }
                    catch (Exception ex)
                    {
                        if (mIsDebug) { 
                            Debug.WriteLine(ex);
                        }
                    }
                    finally
                    {
                        mSocket = null;
                    }
                }
                /* 初始化連線物件 */
                var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                /* 依照使用者的要求給予屬性值 */
                socket.ReceiveTimeout = DefaultReceiveTimeout;
                // These values are read only here, so changing the Default properties affects the
                // next Connect, not a live connection.
                socket.SendTimeout = DefaultSendTimeout;
                socket.ReceiveBufferSize = DefaultReceiveBufferSize;
                socket.SendBufferSize = DefaultSendBufferSize;
                /* 回存 */
                this.mSocket = socket;
                // The Connection status is raised synchronously on the caller's thread before the
                // connect begins.
                this.mStatus = ClientStatusType.Connection;
                OnChanged();
                /* 開始連線 */
                var connectHandle = mSocket.BeginConnect(host, port, new AsyncCallback(OnConnected), null);
                // Blocks the caller for up to 10000 ms; OnConnected may run on another thread
                // during this wait.
                connectHandle.AsyncWaitHandle.WaitOne(10000, true);
                // After a timeout or failed connect the socket is not connected; the null check
                // covers OnConnected having already torn it down and nulled the field.
                if (mSocket != null && !mSocket.Connected)
                {
                    Disconnect();
                    return;
                }
            }
            catch (Exception ex)
            {
                if (mIsDebug) {
                    Debug.WriteLine(ex);
                }
                // Unlike the socket-checked overload, this releases whatever socket is current.
                ReleaseConnection(); // 連線失敗釋放掉
            }
        }

        /// <summary>
        /// 有要求的中斷連線
        /// </summary>
        /// <remarks>
        /// 1.中斷前必先釋放所有資源
        /// 2.中斷不代表釋放 ( DisConnect
        /// </remarks>
        public void Disconnect()
        {
            // The socket being disconnected; a handler that reconnects meanwhile makes another.
            var socket = mSocket;
            try
            {
                // Repeated calls while Disconnection or Disconnected skip the shutdown, but the
                // finally block still runs.
                if (this.mStatus != ClientStatusType.Disconnection && this.mStatus != ClientStatusType.Disconnected)
                {
                    this.mStatus = ClientStatusType.Disconnection;
                    OnChanged();
                    if (socket != null)
                    {
                        // Lingering for one second lets close wait up to that long for unsent
                        // data.
                        var linger = new LingerOption(true, 1);
                        socket.LingerState = linger;
                        //如果還是連線中
                        if (socket.Connected)
                        {
                            // The socket taken above is used throughout, so a reconnect that
                            // replaces it meanwhile is not shut down.
                            socket.Shutdown(SocketShutdown.Both);
                            // The socket is passed as async state so OnDisconnected releases only
                            // this one; if the finally below has already released it, that later
                            // release sees a different current socket and does nothing.
                            socket.BeginDisconnect(false, new AsyncCallback(OnDisconnected), socket);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (mIsDebug) {
                    Debug.WriteLine(ex);
                }
            }
            finally
            {
                // Runs whatever the status, so the socket is disposed and buffers cleared even
                // when the earlier steps threw or were skipped, unless a receive callback has
                // already released it and a new connection has taken its place.
                ReleaseConnection(socket);
            }
        }
        /// <summary>
        /// 發送資訊給發送者
        /// </summary>
        /// <param name="value"></param>
        public void Send(byte[] value)
        {
            // Null and zero-length payloads are both rejected with ArgumentNullException.
            if (value == null) { throw new ArgumentNullException("你沒給 发送的資料，是要發送個寂寞嗎"); }
            if (value.Length == 0) { throw new ArgumentNullException("你沒給 发送的資料，是要發送個寂寞嗎"); }
            // When no socket is connected the call returns silently and the bytes are dropped.
            if (mSocket != null && mSocket.Connected)
            {
                try
                {
                    // Completion is handled by OnSendFinish; no state is passed, so that callback
                    // works on whatever mSocket is then.
                    mSocket?.BeginSend(value, 0, value.Length, SocketFlags.None, new AsyncCallback(OnSendFinish), null);
                }
                catch (Exception ex)
                {
                    if (mIsDebug) { 
                        Debug.WriteLine(ex);
                    }
                    // A send that cannot be started tears the whole connection down.
                    Disconnect();
                }
            }
        }

        /// <summary>
        /// Releases the connection only while the given socket is still the current one, so a
        /// late callback of an earlier socket leaves a newer connection alone. The lock lets one
        /// release of a socket run at a time, including a reconnect from its status handler.
        /// </summary>
        private void ReleaseConnection(object socket)
        {
            lock (mReleaseLock)
            {
                // Reference comparison; when both the captured socket and mSocket are null, as
                // when Disconnect runs with no socket, the release still proceeds and reports
                // Disconnected if needed.
                if (socket == mSocket)
                    ReleaseConnection();
            }
        }

        /// <summary>
        /// 釋放目前相關連線資源
        /// </summary>
        private void ReleaseConnection()
        {
            try
            {
                // Disposal errors are only logged; the finally block resets state regardless.
                mSocket?.Dispose();
            }
            catch (Exception ex)
            {
                if (mIsDebug) { 
                    Debug.WriteLine(ex);
                }
            }
            finally
            {
                mSocket = null;                              // 釋放gcd資源
                // The receive buffer is recreated at the next successful connect, so an empty
                // array here is enough.
                this.mTempBuffer = new byte[0];                 // 清除暫存資料
                this.mDataBlockCollector.Clear();            // 清除接收
            }
            // Raising the event only on an actual change means a connection released from several
            // paths reports Disconnected once.
            if (mStatus != ClientStatusType.Disconnected)
            {
                mStatus = ClientStatusType.Disconnected;
                OnChanged();                                 // 狀態更改
            }

        }
        #region 非同步的作業
        private void OnConnected(IAsyncResult e)
        {
            try
            {
                // The null check skips callbacks that arrive after a timeout or dispose has
                // already released the socket.
                if (mSocket != null)
                {
                    /* 由於沒有 timeout的設置 ( 建立的 , 連線的 , 斷線的 )只有接收和發送有rate winodw的設置
                     * 所以由應用層級的角度來說    全都是異步
                     */
                    mSocket.EndConnect(e); // 接收非同步連線請求
                    //初始化接收緩衝區
                    mTempBuffer = new byte[DefaultReceiveBufferSize];
                    // Connected is raised before receiving starts, so a handler may Send
                    // immediately.
                    mStatus = ClientStatusType.Connected;
                    OnChanged();
                    // 連線成功後，就要進行監聽接收了
                    mSocket.BeginReceive(mTempBuffer, 0, mTempBuffer.Length, SocketFlags.None, new AsyncCallback(OnReceiveFinish), mSocket);
                }
            }
            catch (Exception ex)
            {
                if (mIsDebug) {
                    Debug.WriteLine(ex);
                }
                // A refused or failed connect goes through Disconnect, raising Disconnection and
                // then Disconnected.
                Disconnect(); // 連線失敗要記得斷開
            }
        }
        private void OnReceiveFinish(IAsyncResult e)
        {
            int size;
            try
            {
                // A receive pending on a socket that was released, or that a later Connect has
                // replaced, leaves the current connection alone.
                if (e.AsyncState != mSocket)
                    return;
                // Receiving continues only on the current, connected socket; every other outcome
                // releases it.
                if (mSocket != null)
                {
                    if (mSocket.Connected)
                    {
                        // EndReceive相當於收尾回傳接收長度即可。
                        size = mSocket.EndReceive(e);
                        // 沒有數據長度為0，代表對方已關閉
                        if (size <= 0)
                        {
                            // A zero-length read means the peer closed its side.
                            ReleaseConnection(e.AsyncState);
                            return;
                        }
                        // 保存片段
                        mDataBlockCollector.Append(mTempBuffer, size);
                        // 沒有後續數據時才交出
                        if (mSocket.Available <= 0)
                        {
                            // 數據都交由i給外部自行抉擇
                            OnReceived(mDataBlockCollector.Data.ToArray());
                            // Example with a 4096-byte buffer and 6000 bytes arriving: the first
                            // read takes 4096 with 1904 still available, so nothing is raised; the
                            // second takes 1904, Available is 0, and one 6000-byte array is
                            // delivered before clearing.
                            mDataBlockCollector.Clear();
                        }
                    }
                    else
                    {
                        // 已經不連線，觸發中斷動作。
                        ReleaseConnection(e.AsyncState);
                        // The socket dropped without a zero-length read, so the connection is
                        // released here.
                        return;
                    }
                    // 再次等待下一個時間到來。
                    mSocket.BeginReceive(mTempBuffer, 0, mTempBuffer.Length, SocketFlags.None, new AsyncCallback(OnReceiveFinish), mSocket);
                }
                else
                {
                    // The socket field was cleared meanwhile; release only if the captured socket
                    // still matches.
                    ReleaseConnection(e.AsyncState);
                }

            }
            catch (Exception ex)
            {
                if (mIsDebug) { 
                    Debug.WriteLine(ex);
                }
                // Any receive error, including EndReceive on a disposed socket, ends the
                // connection for this socket only.
                ReleaseConnection(e.AsyncState);
            }

        }
        /// <summary>
        /// EndSend is called only while still connected; otherwise the completion is left unended.
        /// </summary>
        private void OnSendFinish(IAsyncResult e)
        {
            try
            {
                if (mSocket != null && mSocket.Connected)
                {
                    mSocket.EndSend(e);
                }
            }
            catch (Exception ex)
            {
                if (mIsDebug) {
                    Debug.WriteLine(ex);
                }
                // A failed send is treated like a lost connection.
                Disconnect();
            }

        }
        private void OnDisconnected(IAsyncResult e)
        {
            // The disconnect ends on the socket that began it; a socket that a later Connect made
            // meanwhile is not released.
            var socket = (Socket)e.AsyncState;
            try
            {
                // Errors from ending the disconnect are only logged, since the release below runs
                // either way.
                socket?.EndDisconnect(e);
            }
            catch (Exception ex)
            {
                if (mIsDebug) { 
                    Debug.WriteLine(ex);
                }
            }
            finally
            {
                // Released through the checked overload, so a newer connection made meanwhile
                // survives.
                ReleaseConnection(socket);
            }
        }
        #endregion
        #region 收尾事件
        /// <summary>
        /// Disposal raises no status event and detaches both events, so handlers hear nothing from
        /// this object afterward.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!mIsDisposed)
            {
                if (disposing)
                {
                    // Only with disposing true are Tag and status reset; the socket and events are
                    // cleared in both cases.
                    Tag = null;
                    mStatus = ClientStatusType.Disconnected;
                }
                try
                {
                    mSocket?.Dispose();
                }
                catch (Exception ex)
                {
                    if (mIsDebug) { 
                        Debug.WriteLine(ex);
                    }
                }
                finally
                {
                    mSocket = null;
                    this.OnChangeStatus = null;
                    this.OnReceive = null;

                }
                // Set last, so a second Dispose call does nothing.
                mIsDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            // The finalizer call is suppressed since disposal has already run.
            GC.SuppressFinalize(this);
        }
        #endregion
        /// <summary>
        /// 預設的逾時設置是10毫秒
        /// </summary>
        public TcpClient()
        {
            // Defaults are 4096-byte socket buffers and 10-millisecond send and receive timeouts,
            // and they apply when Connect builds a socket.
            this.mTempBuffer = new byte[1024 * 4];
            this.DefaultReceiveBufferSize = 1024 * 4;
            this.DefaultReceiveTimeout = 10;
            this.DefaultSendBufferSize = 1024 * 4;
            this.DefaultSendTimeout = 10;
            // One collector lives for the object's lifetime; it is cleared rather than replaced
            // between connections.
            this.mDataBlockCollector = new BufferCollector();
        }
    }
}
