using CYSANIX.Sockets.Arguments;
using ByteBuffers;
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace CYSANIX.Sockets.Tcp
{
    /// <summary>
    /// TCP клиент
    /// </summary>
    public class TcpClient
    {
        /// <summary>
        /// Событие "Соединено с сервером"   
        /// </summary>
        public event EventHandler Connected;

        /// <summary>
        /// Событие "Отключено от сервера"
        /// </summary>
        public event EventHandler Disconnected;
        
        /// <summary>
        /// Событие "Ошибка работы сокета"
        /// </summary>
        public event EventHandler<ErrorClientArgs> ClientErrors;

        /// <summary>
        /// Событие "Получено сообщение"
        /// </summary>
        public event EventHandler<ReceiveClientArgs> ReceiveMessage;

        /// <summary>
        /// Событие "Сообщение отправлено"
        /// </summary>
        public event EventHandler<SendClientArgs> SendMessage;

        /// <summary>
        /// Пользовательский тэг
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Таймаут приема, мс
        /// </summary>
        public int TimeoutReceive { get; internal set; }

        /// <summary>
        /// Таймаут посылки, мс
        /// </summary>
        public int TimeoutSend { get; internal set; }

        /// <summary>
        /// Кодировка строковых данных
        /// </summary>
        public Encoding StringEcncoding { get; internal set; }

        /// <summary>
        /// Возвращает true - если к серверу установлено соединение
        /// </summary>
        public bool IsConnected { get { return isConnected; } }

        /// <summary>
        /// Признак установленного соединения
        /// </summary>
        private volatile bool isConnected;

        /// <summary>
        /// Объект сокета
        /// </summary>
        internal Socket Socket { get; set; }

        /// <summary>
        /// Размер буфера приема
        /// </summary>
        public int SizeBuffer { get; internal set; }

        /// <summary>
        /// Буфер приема
        /// </summary>
        internal byte[] Buffer { get; set; }

        /// <summary>
        /// Буфер сборки принятых данных
        /// </summary>
        internal ReceiveBuffer MessageBuffer { get; set; }

        /// <summary>
        /// Объект блокировки сокета
        /// </summary>
        private object lockSocket;

        /// <summary>
        /// Constructor
        /// </summary>
        public TcpClient()
        {
            // With a 1024-byte buffer, a 3000-byte burst is read in three passes: 1024, 1024 and
            // 952 bytes. These are joined in MessageBuffer before being raised as one message.
            SizeBuffer = 1024;

            //Буфер приема
            Buffer = new byte[SizeBuffer];

            //Сборщик сообщений (пакетов)
            MessageBuffer = new ReceiveBuffer();

            //Таймауты
            TimeoutReceive = 500;
            // Both default timeouts are 500 ms.
            TimeoutSend = 500;

            //Кодировка по умолчанию - UTF8
            StringEcncoding = Encoding.UTF8;

            //Object for lock
            lockSocket = new object();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="encoding">Кодировка строковых данных</param>
        /// <param name="buffre_size">Размер буфера приема</param>
        /// <param name="receive_timeout">Таймаут на прием данных (мс)</param>
        /// <param name="send_timeout">Таймаут на передачу данных (мс)</param>
        public TcpClient(Encoding encoding, int buffre_size = 1024, int receive_timeout = 500, int send_timeout = 500)
        {
            //Размер буфера приема
            SizeBuffer = buffre_size;

            //Буфер приема
            Buffer = new byte[1024];

            //Сборщик сообщений (пакетов)
            MessageBuffer = new ReceiveBuffer();

            //Таймауты
            TimeoutReceive = receive_timeout;
            TimeoutSend = send_timeout;

            //Кодировка
            StringEcncoding = encoding;

            //Object for lock
            lockSocket = new object();
        }


        /// <summary>
        /// Вызывается при возникновении ошибки сокета
        /// </summary>
        /// <param name="errorType">Тип ошибки</param>
        /// <param name="message">Текст ошибки</param>
        internal void RaiseClientError(ClientErrorType errorType, string message)
        {
            // Every event is raised on a thread-pool task, so handlers never run inside lockSocket
            // or block the socket callbacks. As a result, the order between events is not
            // guaranteed; for example, ReceiveMessage may arrive before Connected. An exception
            // thrown by a handler stays inside its task and does not reach this class.
            Task.Factory.StartNew(delegate ()
            {
                ClientErrors?.Invoke(this, new ErrorClientArgs(errorType, message));
            });
        }

        /// <summary>
        /// Вызывается при приеме данных
        /// </summary>
        /// <param name="data">Принятые данные</param>
        internal void RaiseReceive(byte[] data)
        {
            Task.Factory.StartNew(delegate ()
            {
                ReceiveMessage?.Invoke(this, new ReceiveClientArgs(data, StringEcncoding));
            });
        }

        /// <summary>
        /// Вызывается после передачи данных
        /// </summary>
        /// <param name="count">Количество переданных байт</param>
        internal void RaiseSend(int count)
        {
            Task.Factory.StartNew(delegate ()
            {
                SendMessage?.Invoke(this, new SendClientArgs(count));
            });
        }

        /// <summary>
        /// Вызывается при отключении от сервера
        /// </summary>
        internal void RaiseDisconnected()
        {
            Task.Factory.StartNew(delegate ()
            {
                Disconnected?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Вызывается при подключении к серверу
        /// </summary>
        internal void RaiseConnected()
        {
            Task.Factory.StartNew(delegate ()
            {
                Connected?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Подключение к серверу
        /// </summary>       
        /// <param name="server_host">Адрес сервера</param>
        /// <param name="server_port">Порт сервера</param>
        public void Connect(string server_host, int server_port)
        {
            //Lock Socket
            lock (lockSocket)
            {
                //Если сервер уже подключен
                if (IsConnected)
                    RaiseClientError(ClientErrorType.SocketIsConnected, "Socket is already connected");
                else
                {
                    // Any SocketException during setup, including a failed DNS lookup, is reported
                    // as InitSocketError. Every other exception is reported as ConnectSocketError.
                    // Connect itself never throws.
                    try
                    {
                        //Коннект уже был создан
                        if (Socket != null)
                        {
                            try
                            {
                                // The socket from an earlier attempt is disposed before a new one
                                // is created, and any failure in doing so is ignored.
                                var sock = Socket;

                                //Полностью закрываем сокет и освобождаем ресурсы
                                if (sock != null)
                                    sock.Dispose();

                                //Забываем про сокет
                                Socket = null;

                            } catch { }
                        }

                        //Создаем соединение
                        IPEndPoint endpoint = new IPEndPoint(
                            Array.Find(Dns.GetHostAddresses(server_host), delegate (IPAddress check) { return check.AddressFamily == AddressFamily.InterNetwork; }), server_port);

                        //New socket            
                        var client_socet = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                        //Установка таймаута сокету
                        client_socet.ReceiveTimeout = TimeoutReceive;
                        // These timeouts govern the blocking Send and Receive calls. The Begin/End
                        // calls used in this class do not wait on them.
                        client_socet.SendTimeout = TimeoutSend;

                        //Измеяем рабочий сокет
                        Socket = client_socet;

                        //Выполняем соединение с сервером
                        Socket.BeginConnect(endpoint, ConnectCallback, client_socet);
                    }
                    catch (SocketException e) { RaiseClientError(ClientErrorType.InitSocketError, e.Message); }
                    catch (Exception e) { RaiseClientError(ClientErrorType.ConnectSocketError, e.Message); }
                }
            }
        }

        /// <summary>
        /// Передача строки данных
        /// </summary>
        /// <param name="value">Строка для передачи</param>
        public void Send(string value)
        {
            // The same encoding is used to decode received data, so both sides of the connection
            // must agree on it.
            Send(StringEcncoding.GetBytes(value));
        }

        /// <summary>
        /// Передача массива байт
        /// </summary>
        /// <param name="value">Данные для передачи</param>
        public void Send(byte[] value)
        {
            // Sending while disconnected raises SoccketIsNotConnected and does nothing else; no
            // exception is thrown.
            if (IsConnected)
            {
                try
                {
                    // Send does not take lockSocket, so Socket is copied to a local first.
                    // Disconnect may set the property to null at any moment.
                    var socket = Socket;
                    if (socket != null)
                    {
                        // The call returns at once. The number of bytes actually sent is reported
                        // later through SendMessage from SendCallback.
                        socket.BeginSend(value, 0, value.Length, SocketFlags.None, new AsyncCallback(SendCallback), null);
                    }
                }
                catch (SocketException e)
                {
                    // Any send failure tears down the whole connection, so a caller has to call
                    // Connect again.
                    RaiseClientError(ClientErrorType.SendDataError, e.Message);
                    //Отключаемся полностью
                    Disconnect();
                }
                catch (Exception e)
                {
                    RaiseClientError(ClientErrorType.SendDataError, e.Message);
                    //Отключаемся полностью
                    Disconnect();
                }
            }
            else
                RaiseClientError(ClientErrorType.SoccketIsNotConnected, "Socket is not connected");
        }

        /// <summary>
        /// Закрытие соединения
        /// </summary>
        public void Disconnect()
        {
            //Lock object
            lock (lockSocket)
            {
                //Проверяем - создан ли сокет
                if (Socket != null)
                {
                    try
                    {
                        //Опция полного закрытия сокета
                        LingerOption lingerOption = new LingerOption(true, 1);
                        // Lingering for 1 second lets Close wait up to that long for queued
                        // outgoing data before the connection is dropped.
                        Socket.LingerState = lingerOption;
                    }
                    catch (Exception e)
                    {
                        // A failure to set linger is reported, and closing still continues below.
                        RaiseClientError(ClientErrorType.CloseConnection, "CloseConnection () = " + e.Message);
                    }

                    // The finally block forgets the socket even if Close or Dispose throws. The
                    // exception itself still reaches the caller of Disconnect.
                    try
                    {
                        Socket.Close();
                        Socket.Dispose();
                    }
                    finally
                    {
                        //Забываем про сокет
                        Socket = null;
                    }
                }

                //Зафиксировано отключения от сервера (один раз)
                if (IsConnected)
                {
                    // The flag is cleared under the lock before the event is raised. Because of
                    // this, Disconnected fires once per connection even when several callbacks and
                    // Send all call Disconnect.
                    isConnected = false;
                    RaiseDisconnected();
                }
            }
        }

        /// <summary>
        /// Обратный вызов, который вызывается при подключении к серверу
        /// </summary>
        /// <param name="ar">Результат асинхронной операции</param>
        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                // Disconnect may run before this callback and set Socket to null, or a later Connect
                // may replace it; in both cases the callback does nothing.
                if (Socket != null && ar.AsyncState == Socket)
                {
                    // EndConnect throws if the connection failed, for example when it is refused
                    // or times out. That path reports ConnectSocketError and disposes the socket.
                    // No Disconnected event follows, because isConnected was never set.
                    Socket.EndConnect(ar);

                    //Очистка буфера
                    Buffer = new byte[SizeBuffer];

                    //Подключились !
                    isConnected = true;
                    // Connected is raised before receiving starts. Since handlers run
                    // asynchronously, the first received data can still be raised ahead of it.
                    RaiseConnected();

                    //Забираем данные из сети
                    Socket.BeginReceive(Buffer, 0, Buffer.Length, SocketFlags.None, new AsyncCallback(ReceiveCallback), null);
                }
            }
            catch (SocketException e)
            {
                RaiseClientError(ClientErrorType.ConnectSocketError, e.Message);
                //Отключаемся полностью, если сокет попытки всё ещё текущий
                lock (lockSocket)
                    if (ar.AsyncState == Socket)
                        Disconnect();
            }
            catch (Exception e)
            {
                RaiseClientError(ClientErrorType.ConnectSocketError, e.Message);
                //Отключаемся полностью, если сокет попытки всё ещё текущий
                lock (lockSocket)
                    if (ar.AsyncState == Socket)
                        Disconnect();
            }
        }

        /// <summary>
        /// Обратный вызов, который вызывается при приеме данных
        /// </summary>
        /// <param name="ar">Результат асинхронной операции</param>
        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                // If Disconnect has already cleared Socket, the callback only confirms the
                // disconnected state.
                if (Socket != null)
                {
                    // A socket the framework already reports as disconnected is treated the same
                    // as a closed connection.
                    if (Socket.Connected)
                    {
                        // A zero-byte result means the peer closed the connection gracefully, so
                        // that branch disconnects instead of reading again.
                        int Length = Socket.EndReceive(ar);

                        //Байты есть
                        if (Length > 0)
                        {
                            //Принятые данные передаем буферу сборки
                            MessageBuffer.AppendBytes(Buffer, Length);

                            //Если в сокете больше нет данных
                            if (Socket.Available <= 0)
                            {
                                // A message is closed whenever the socket reports no more pending
                                // bytes, so the boundary depends on timing rather than on content.
                                // Data sent as one block but arriving in separate bursts is raised
                                // as several messages, and two blocks that arrive together are
                                // raised as one.
                                RaiseReceive(MessageBuffer.Bytes);
                                // The assembly buffer must be cleared right after its block is
                                // taken, or the next message would start with the bytes already
                                // raised.
                                MessageBuffer.ClearBytes();
                            }

                            //Забираем данные из сети
                            Socket.BeginReceive(Buffer, 0, Buffer.Length, SocketFlags.None, new AsyncCallback(ReceiveCallback), null);
                        }
                        //Ошибка чтения данных - разрыв соединения
                        else
                        {
                            //Закрытие соединения
                            Disconnect();
                        }
                    }
                    else
                        //Не подключено
                        Disconnect();
                }
                else
                    //Не подключено
                    Disconnect();
            }
            catch (SocketException e)
            {
                // Receive failures always end the connection. The error event is queued before
                // Disconnect, but it may still be delivered after Disconnected.
                RaiseClientError(ClientErrorType.ReceiveDataError, e.Message);
                //Отключаемся полностью
                Disconnect();
            }
            catch (Exception e)
            {
                RaiseClientError(ClientErrorType.ReceiveDataError, e.Message);
                //Отключаемся полностью
                Disconnect();
            }
        }

        /// <summary>
        /// Обратный вызов, который вызывается когда данные были успешно переданы
        /// </summary>
        /// <param name="ar">Результат асинхронной операции</param>
        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                if (Socket != null)
                {
                    // When the socket is no longer connected, EndSend is skipped and no
                    // SendMessage is raised for this send.
                    if (Socket.Connected)
                    {
                        int Length = Socket.EndSend(ar);
                        // The count may be smaller than the length of the array passed to Send.
                        RaiseSend(Length);
                    }
                }
            }
            catch (SocketException e)
            {
                RaiseClientError(ClientErrorType.SendDataError, e.Message);
                //Отключаемся полностью
                Disconnect();
            }
            catch (Exception e)
            {
                RaiseClientError(ClientErrorType.SendDataError, e.Message);
                //Отключаемся полностью
                Disconnect();
            }
        }
    }
}
