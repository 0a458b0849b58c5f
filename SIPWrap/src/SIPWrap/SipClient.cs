using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace SIPWrap
{
	/// <summary>
	/// Клиент
	/// </summary>
	public sealed partial class SipClient : ISipClient, IDisposable
    {
		private SipStateType state;
		private readonly ILogger<SipClient> logger;
		private SIPVoipSDK.CAbtoPhone phone;
		private readonly ConcurrentDictionary<int, LineContext> lines;
		private readonly ISipClientEventHandler eventHandler;
		private IDestinationFormater formater;
		private SipClientOptions options;
		private CancellationTokenSource cancelTokenSource;
		private bool disposed;
		/// <summary>
		/// Параметры
		/// </summary>
		public SipClientOptions Options => options;
		/// <summary>
		/// Состояние клиента
		/// </summary>
		public SipStateType State 
		{
			get => state;
			private set => state = value;
		}
		/// <summary>
		/// Линии
		/// </summary>
		public ICollection<LineContext> Lines => lines.Values;

		#region Обработчики событий SIP-клиента

		/// <summary>
		/// Обработчик события инициализации телефона
		/// </summary>
		/// <param name="message"></param>
		private void phone_OnInitialized(string message)
		{
			logger.LogDebug("Phone_OnInitialized({0})", message);
		}
		/// <summary>
		/// Обработчик служебного уведомления телефона
		/// </summary>
		/// <param name="message"></param>
		private void phone_OnNotification(string message)
		{
			logger.LogDebug("Phone_OnNotification({0})", message);
		}
		/// <summary>
		/// Обработчик события на результат регистрации
		/// </summary>
		/// <param name="ev"></param>
		/// <param name="errCode"></param>
		/// <param name="msg"></param>
		/// <param name="expire"></param>
		private void phone_OnRegistrationResult(SIPVoipSDK.RegistrationEvent ev, int errCode, string msg, int expire) 
		{
			logger.LogDebug("Phone_OnRegistrationResult({0}, {1}): {2}", ev, errCode, msg);
			if (ev == SIPVoipSDK.RegistrationEvent.eRegSuccess) 
			{
				State = SipStateType.Registered;
				OnChangeState();
				return;
			}
			if (ev == SIPVoipSDK.RegistrationEvent.eRegFailed)
			{
				State = SipStateType.RegisteredError;
				OnChangeState(msg);
			}
		}
		/// <summary>
		/// Обработчик события на результат перевода вызова
		/// </summary>
		/// <param name="failure"></param>
		private void phone_OnXferResult(string failure)
		{
			logger.LogDebug("Phone_OnXferResult({0})", failure);
		}
		/// <summary>
		/// Обработчик события на получение входящего вызова
		/// </summary>
		/// <param name="fromParty"></param>
		/// <param name="phoneLine"></param>
		private void phone_OnIncomingCall(string fromParty, int phoneLine)
		{
			logger.LogDebug("Phone_OnIncomingCall({0}): {1}", phoneLine, fromParty);
			// Lines are keyed 1..8. Events for any other line number are rejected, because no
			// context exists for them.
			if (!lines.TryGetValue(phoneLine, out LineContext line))
			{
				logger.LogError("Not found line with ID={0}", phoneLine);
				phone.RejectCallLine(phoneLine);
				return;
			}
			// FromSip returns null for addresses it cannot parse, and such calls are rejected. The
			// line is only assigned an identifier once parsing succeeds.
			CallerIdentifier id = (CallerIdentifier)formater.FromSip(fromParty);
			if (id is null)
			{
				logger.LogError("Not support caller address \"{0}\"", fromParty);
				phone.RejectCallLine(phoneLine);
				return;
			}
			logger.LogError("Incoming call on line {0}", line.Id);
			line.SetIdentifier(id);
			OnIncomingCall(line);
		}
		/// <summary>
		/// Обработчик события на установку соединения
		/// </summary>
		/// <param name="number"></param>
		/// <param name="phoneLine"></param>
		private void phone_OnEstablishedCall(string number, int phoneLine)
		{
			logger.LogDebug("Phone_OnEstablishedCall({0}): {1}", phoneLine, number);
			if (!lines.TryGetValue(phoneLine, out LineContext line))
			{
				logger.LogError("Not found line with ID={0}", phoneLine);
				phone.RejectCallLine(phoneLine);
				return;
			}
			if (options.HoldResponse && line.State == LineStateType.Incoming)
			{
				logger.LogDebug("Hold call {0} for {1} ms", phoneLine, options.HoldTimeout);
				// When HoldResponse is set, an incoming call that has just been answered is put on
				// hold for HoldTimeout ms and then retrieved, with 500 ms pauses on each side. All
				// of this blocks the SDK event thread. For example, a HoldTimeout of 3000 delays
				// OnCallStart by about 4000 ms.
				Thread.Sleep(500);
				phone.HoldCall(phoneLine);
				Thread.Sleep(options.HoldTimeout);
				phone.HoldRetrieveCall(phoneLine);
				Thread.Sleep(500);
			}
			// Only a line in Dial state becomes Speak. Any other state, Incoming included, becomes
			// Answer. The hold branch above therefore has to read the state before this assignment
			// changes it.
			line.State = line.State == LineStateType.Dial ? LineStateType.Speak : LineStateType.Answer;
			OnCallStart(line);
		}
		/// <summary>
		/// Обработчик события на прием тонального сигнала
		/// </summary>
		/// <param name="tone"></param>
		/// <param name="connectionId"></param>
		/// <param name="phoneLine"></param>
		private void phone_OnCallDTMF(int tone, int connectionId, int phoneLine)
		{
			// tone is treated as a character code. Convert.ToChar throws OverflowException for
			// values outside 0..65535, and this happens before the try block.
			char symbol = Convert.ToChar(tone);
			logger.LogDebug("Phone_OnCallDTMF({0}): {1} ({2})", phoneLine, symbol, tone);
			if (!lines.TryGetValue(phoneLine, out LineContext line)) 
			{
				logger.LogError("Not found line with ID={0}", phoneLine);
				phone.RejectCallLine(phoneLine);
				return;
			}
			try
			{
				// TrySet takes DtmfFilterTimeout. OnReceiveTone is raised only when TrySet returns
				// true. Exceptions are logged here so they never reach the SDK callback.
				if (line.Dtmf.TrySet(symbol, options.DtmfFilterTimeout))
				{
					OnReceiveTone(line);
				}
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "phone_OnCallDTMF({0})", ex.Message);
			}
		}
		/// <summary>
		/// Обработчик события завершения вызова
		/// </summary>
		/// <param name="message"></param>
		/// <param name="status"></param>
		/// <param name="phoneLine"></param>
		private void phone_OnClearedCall(string message, int status, int phoneLine)
		{
			logger.LogDebug("Phone_OnClearedCall({0}, {1}): {2}", phoneLine, status, message);
			if (!lines.TryGetValue(phoneLine, out LineContext line))
			{
				logger.LogError("Not found line with ID={0}", phoneLine);
				return;
			}
			// The caller is captured before Clear() resets the line, so OnCallEnd still receives
			// the party that was on the call.
			CallerIdentifier id = (CallerIdentifier)line.Caller;
			line.Clear();
			OnCallEnd(line, id);
		}
		/// <summary>
		/// Обработчик события на окончание воспроизведения
		/// </summary>
		/// <param name="number"></param>
		/// <param name="phoneLine"></param>
		private void phone_OnPlaybackPlayEnd(string number, int phoneLine)
		{
			logger?.LogDebug("Phone_OnPlaybackPlayEnd({0}): {1}", phoneLine, number);
			if (!lines.TryGetValue(phoneLine, out LineContext line))
			{
				logger?.LogWarning("Not found line with ID={0}", phoneLine);
				phone.RejectCallLine(phoneLine);
				return;
			}
			// The sound is taken and the line's Sound reset before the stop event is raised. The
			// handler can therefore start a new playback on the same line.
			SoundMetadata sound = (SoundMetadata)line.Sound;
			line.Sound = null;
			OnPlayStop(line, sound);
		}
		#endregion

		/// <summary>
		/// Создает новый экземпляр <see cref="SipClient"/>
		/// </summary>
		/// <param name="loggerFactory">фабрика логеров</param>
		/// <param name="eventHandler">обработчик событий</param>
		public SipClient(ILoggerFactory loggerFactory, ISipClientEventHandler eventHandler)
		{
			#region Резервируем соединения
			// Инициализиуем пул линий
			const int maxLinesCount = 8;
			lines = new ConcurrentDictionary<int, LineContext>();
			// Line ids start at 1, so valid ids are 1..8. The dictionary is filled once here and
			// never gets new keys afterwards.
			for (int i = 1; i <= maxLinesCount; i++)
			{
				lines.TryAdd(i, new LineContext { Id = i });
			}
			#endregion
			#region Резервируем объекты для сервиса
			// A null factory falls back to the no-op logger, so logger is never null after
			// construction.
			logger = loggerFactory is not null ? loggerFactory.CreateLogger<SipClient>() : NullLogger<SipClient>.Instance;
			formater = new DestinationFormater();
			this.eventHandler = eventHandler ?? throw new ArgumentNullException(nameof(eventHandler));
			#endregion
			#region Настраиваем телефон
			// The phone is created through COM by class id. Events are subscribed before
			// Initialize, so early notifications are not lost.
			Type phoneType = Type.GetTypeFromCLSID(new Guid("86D05835-0348-4B88-A839-9C9CA485854D"));
			phone = (SIPVoipSDK.CAbtoPhone)Activator.CreateInstance(phoneType);

			SubscribePhoneEvents();
			InitializePhone();
			#endregion
		}
		/// <summary>
		/// Выполняет начальную настройку и инициализацию телефона
		/// </summary>
		private void InitializePhone()
		{
			logger.LogDebug("Configuring phone...");
			SIPVoipSDK.CConfig config = phone.Config;
			config.LicenseUserId = "<license-user-id>";
			config.LicenseKey = "<license-key>";
			config.LogLevel = SIPVoipSDK.LogLevelType.eLogNone;
			logger.LogDebug("Applying phone config...");
			// The license and log level must be applied before Initialize. The 100 ms pause lets
			// the SDK settle between the two calls.
			phone.ApplyConfig();
			logger.LogDebug("Phone config applied");
			Thread.Sleep(100);
			logger.LogDebug("Initializing phone...");
			phone.Initialize();
		}
		/// <summary>
		/// Подключается к SIP-серверу
		/// </summary>
		/// <param name="options">опции подключения</param>
		/// <returns></returns>
		public async Task Start(SipClientOptions options)
		{
			// Проверяем, что клиент еще не запущен
			if (cancelTokenSource is not null && cancelTokenSource.IsCancellationRequested is not true)
			{
				logger.LogError("Do action \"Start\" when SIP-client has already started.");
				return;
			}
			// Создаем источник для отмены
			cancelTokenSource = new CancellationTokenSource();
			// Проверяем параметры запуска
			this.options = options ?? throw new ArgumentNullException(nameof(options));
			// Очищаем пул линий
			ClearLines();

			try
			{
				// Подключаемся к серверу
				await Connect();
				// Registartion only means the config was applied. Registered or RegisteredError
				// arrives later through phone_OnRegistrationResult.
				State = SipStateType.Registartion;
				OnChangeState();
			}
			catch (Exception ex) 
			{
				// Exceptions from Connect are reported as a state change rather than thrown from
				// Start. The token source is cancelled, so Start may be called again.
				cancelTokenSource.Cancel();
				State = SipStateType.RegisteredError;
				OnChangeState(ex.Message);
			}
		}
		/// <summary>
		/// Применяет параметры подключения к телефону
		/// </summary>
		/// <returns></returns>
		private async Task Connect()
		{
			// Иммитируем задержку
			await Task.Delay(100);
			SIPVoipSDK.CConfig config = phone.Config;
			config.LogLevel = (SIPVoipSDK.LogLevelType)options.LogLevel;
			// An empty LogPath falls back to a Log folder under the current directory. Otherwise
			// the trailing separators are trimmed, so "C:\\logs\\" becomes "C:\\logs".
			config.LogPath = string.IsNullOrWhiteSpace(options.LogPath) 
				? $"{Environment.CurrentDirectory}{System.IO.Path.DirectorySeparatorChar}Log"
				: options.LogPath.TrimEnd(System.IO.Path.DirectorySeparatorChar);
			config.RegDomain = options.ServerHost;
			config.RegPort = options.ServerPort;
			config.ProxyDomain = options.OutboundServer;
			config.RegUser = options.User;
			config.RegPass = options.Password;
			config.RegAuthId = options.AuthId;
			config.UserAgent = options.UserAgent;
			config.RegExpire = options.RegExpire;
			phone.ApplyConfig();
		}
		/// <summary>
		/// Сбрасывает параметры подключения телефона
		/// </summary>
		/// <returns></returns>
		private async Task Disconnect()
		{
			// Иммитируем задержку
			await Task.Delay(100);
			SIPVoipSDK.CConfig config = phone.Config;
			// Clearing the registration fields and setting RegExpire to 0 before ApplyConfig drops
			// the server registration.
			config.RegDomain = string.Empty;
			config.ProxyDomain = string.Empty;
			config.RegUser = string.Empty;
			config.RegPass = string.Empty;
			config.RegAuthId = string.Empty;
			config.UserAgent = string.Empty;
			config.RegExpire = 0;
			// Иммитируем задержку
			await Task.Delay(150);
			phone.ApplyConfig();
		}
		/// <summary>
		/// Отключается от SIP-сервера
		/// </summary>
		/// <returns></returns>
		public async Task Stop()
		{
			if (cancelTokenSource is null)
			{
				return;
			}
			// Отменяем операции
			cancelTokenSource.Cancel();
			cancelTokenSource.Dispose();
			cancelTokenSource = null;
			await Disconnect();
			// Очищаем пул линий
			ClearLines();
			await Task.Delay(50);
			State = SipStateType.None;
			OnChangeState();
		}
		/// <summary>
		/// Возвращает первую свободную линию
		/// </summary>
		/// <returns></returns>
		private LineContext GetFreeLine()
		{
			// This returns the first Free line in dictionary enumeration order, or null when all
			// eight are busy.
			return lines.Values.FirstOrDefault(o => o.State == LineStateType.Free);
		}
		/// <summary>
		/// Выполняет звонок по идентификатору
		/// </summary>
		/// <param name="identifier">идентификатор абонента</param>
		/// <param name="data">доп. данные для сессии</param>
		public void Call(CallerIdentifier identifier, IDictionary<string, object> data = null)
		{
			// Every public call-control method does nothing except log unless the client is
			// Registered.
			if (State != SipStateType.Registered) 
			{
				logger?.LogWarning("Not global state, phone is not ready to call");
				return;
			}
			if (identifier is null)
			{
				logger?.LogWarning("Not found identifier to call");
				return;
			}
			LineContext line = GetFreeLine();
			if (line is null)
			{
				logger?.LogInformation("Not found free line to call");
				return;
			}
			logger.LogDebug("Start call to \"{0}\"...", identifier.ToString());
			// The identifier is set and OnOutgoingCall raised before dialing, so the handler sees
			// the line populated before any SDK event for it.
			line.SetIdentifier(identifier, data);
			OnOutgoingCall(line);
			phone.StartCallExLine(line.Id, identifier.Phone, string.Empty);
		}
		/// <summary>
		/// Принимает входящий вызов
		/// </summary>
		/// <param name="lineId">линия телефона</param>
		public void Answer(int lineId)
		{
			if (State != SipStateType.Registered)
			{
				logger?.LogWarning("Not global state, phone is not ready to call");
				return;
			}
			logger.LogDebug("Answering in {0}...", lineId);
			phone.AnswerCallLine(lineId);
		}
		/// <summary>
		/// Завершает вызов
		/// </summary>
		/// <param name="lineId">линия телефона</param>
		public void Handup(int lineId)
		{
			if (State != SipStateType.Registered)
			{
				logger?.LogWarning("Not global state, phone is not ready to call");
				return;
			}

			if (!lines.TryGetValue(lineId, out LineContext line))
			{
				logger?.LogWarning("Not found line with ID={0}", lineId);
				phone.HangUpCallLine(lineId);
				return;
			}
			// A Free line has no active SDK call. It is cleared locally and OnCallEnd is raised
			// without asking the phone to hang up.
			if (line.State == LineStateType.Free)
			{
				CallerIdentifier id = (CallerIdentifier)line.Caller;
				line.Clear();
				OnCallEnd(line, id);
				return;
			}
			logger.LogDebug("Hanup line ({0})...", lineId);
			phone.HangUpCallLine(lineId);
		}
		/// <summary>
		/// Выполняет перевод вызова на новый адрес
		/// </summary>
		/// <param name="destination">номер телефона</param> 
		/// <param name="lineId">линия телефона</param> 
		public void Transfer(string destination, int lineId) 
		{
			if (State != SipStateType.Registered)
			{
				logger?.LogWarning("Not global state, phone is not ready to transfer");
				return;
			}
			CallerIdentifier sender = (CallerIdentifier)formater.FromPhone(destination);
			if (sender is null)
			{
				logger?.LogWarning("Not found identifier to call");
				return;
			}
			if (!lines.TryGetValue(lineId, out LineContext line))
			{
				logger?.LogWarning("Not found line with ID={0}", lineId);
				return;
			}
			logger.LogDebug("Transfer call from ({0}) to {1}...", lineId, destination);
			phone.TransferCallLine(lineId, sender.Value);
			OnCallTransferred(line, sender);
			// A transferred line is hung up after 1.5 s unless the phone has already cleared it.
			// The check runs on a pool thread and reads line.State without a lock; a new call on
			// the line has another caller and is left alone.
			var transferred = line.Caller;
			ThreadPool.QueueUserWorkItem(_ =>
			{
				Thread.Sleep(1500);
				if (line.State != LineStateType.Free && line.Caller == transferred)
				{
					Handup(line.Id);
				}
			});
		}
		/// <summary>
		/// Определяет, обрабатывается вызов с номера телефона
		/// </summary>
		/// <param name="phone"></param>
		/// <returns></returns>
		public bool IsPhoneServed(string phone)
		{
			if (string.IsNullOrWhiteSpace(phone))
			{
				return false;
			}
			// Only busy lines are checked. A null or blank phone always returns false.
			return lines.Values.Any(o => o.State != LineStateType.Free && o.CheckPhone(phone));
		}
		/// <summary>
		/// Запускает вопроизведение звука с файла
		/// </summary>
		/// <param name="sound">метаданные звукового файла</param>
		/// <param name="lineId">идентификатор телефонной линии</param>
		public void PlayStart(SoundMetadata sound, int lineId)
		{
			if (State != SipStateType.Registered)
			{
				logger?.LogWarning("Not global state, phone is not ready to play");
				return;
			}
			if (sound is null)
			{
				logger?.LogWarning("Not found sound to play");
				return;
			}
			if (!lines.TryGetValue(lineId, out LineContext line))
			{
				logger?.LogWarning("Not found line with ID={0}", lineId);
				return;
			}
			logger.LogDebug("Playing sound for call {0}: {1}", lineId, sound.Tag, sound.FilePath);
			// Sound is stored before playback starts, so phone_OnPlaybackPlayEnd can report which
			// file finished.
			line.Sound = sound;
			OnPlayStart(line, sound);
			phone.PlayFileLine(sound.FilePath, line.Id);
		}
		/// <summary>
		/// Останавливает вопроизведение звука с файла
		/// </summary>
		/// <param name="lineId">идентификатор телефонной линии</param>
		public void PlayStop(int lineId)
		{
			if (State != SipStateType.Registered)
			{
				logger?.LogWarning("Not global state, phone is not ready to stop playing");
				return;
			}
			if (!lines.TryGetValue(lineId, out LineContext line)) 
			{
				logger?.LogWarning("Not found line with ID={0}", lineId);
				return;
			}
			logger.LogDebug("Stopping play sound...");
			// Sound is cleared here, so the stop event raised by the SDK will carry a null sound.
			line.Sound = null;
			phone.StopPlaybackLine(line.Id);
		}
		/// <summary>
		/// Освобождает внутренние ресурсы объекта
		/// </summary>
		/// <param name="disposing"></param>
		private void Dispose(bool disposing)
        {
			if (disposed)
			{
				return;
			}
			if (disposing)
			{
				// Managed parts are released only when disposing. Shutdown runs in both paths, and
				// its exceptions are swallowed so the fields are still reset.
				cancelTokenSource?.Dispose();
				ClearLines();
				lines.Clear();
			}
			try
			{
				phone?.Shutdown();
			}
			catch
			{
			}
			// Освобождаем внутренние ресурсы
			cancelTokenSource = null;
			options = null;
			formater = null;
			phone = null;
			// Помечаем как освобождено
			disposed = true;
		}
		/// <summary>
		/// Освобождает ресурсы объекта
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Вызывает событие смены состояния SIP-клиента.
		/// </summary>
		/// <param name="exception">описание исключительной ситуации</param>
		private void OnChangeState(string exception = null)
		{
			eventHandler.OnChangeState(State, exception);
		}
		/// <summary>
		/// Вызывает событие входящего вызова.
		/// </summary>
		/// <param name="line">адрес телфона клиента</param>
		private void OnIncomingCall(LineContext line)
		{
			eventHandler.OnIncomingCall(line, cancelTokenSource?.Token ?? new CancellationToken(true));
		}
		/// <summary>
		/// Вызывает событие исходящего вызова.
		/// </summary>
		/// <param name="line">адрес телфона клиента</param>
		private void OnOutgoingCall(LineContext line)
		{
			eventHandler.OnOutgoingCall(line, cancelTokenSource?.Token ?? new CancellationToken(true));
		}
		/// <summary>
		/// Вызывает событие начала звонка.
		/// </summary>
		/// <param name="line">линия телефона</param>
		private void OnCallStart(LineContext line)
		{
			eventHandler.OnCallStart(line, cancelTokenSource?.Token ?? new CancellationToken(true));
		}
		/// <summary>
		/// Вызывает событие получения набранных DTMF сигналов
		/// </summary>
		/// <param name="line">линия телефона</param>
		private void OnReceiveTone(LineContext line)
		{
			eventHandler.OnReceiveTone(line, cancelTokenSource?.Token ?? new CancellationToken(true));
		}
		/// <summary>
		/// Вызывает событие завершения звонка.
		/// </summary>
		/// <param name="line">линия телефона</param>
		/// <param name="destination">адрес телефона назначения</param>
		private void OnCallEnd(LineContext line, CallerIdentifier destination)
		{
			eventHandler.OnCallEnd(line, destination, cancelTokenSource?.Token ?? new CancellationToken(true));
		}
		/// <summary>
		/// Вызывает событие завершения воспроизведения звука
		/// </summary>
		/// <param name="line">линия телефона</param>
		/// <param name="sound">звуковой файл</param>
		private void OnPlayStop(LineContext line, SoundMetadata sound)
		{
			eventHandler.OnPlayStop(line, sound, cancelTokenSource?.Token ?? new CancellationToken(true));
		}
		/// <summary>
		/// Вызывает событие начала воспроизведения звука
		/// </summary>
		/// <param name="line">линия телефона</param>
		/// <param name="sound">звуковой файл</param>
		private void OnPlayStart(LineContext line, SoundMetadata sound)
		{
			eventHandler.OnPlayStart(line, sound, cancelTokenSource?.Token ?? new CancellationToken(true));
		}
		/// <summary>
		/// Вызывает событие перевода звонка
		/// </summary>
		/// <param name="line">линия телефона</param>
		/// <param name="sender">номер отправителя</param>
		private void OnCallTransferred(LineContext line, CallerIdentifier sender)
		{
			eventHandler.OnCallTransferred(line, sender, cancelTokenSource?.Token ?? new CancellationToken(true));
		}
		/// <summary>
		/// Очищает список линий
		/// </summary>
		private void ClearLines()
		{
			// Each line is reset but stays in the dictionary, so the line ids survive Start and
			// Stop.
			foreach (LineContext line in Lines)
			{
				line.Clear();
			}
		}
	}
}
