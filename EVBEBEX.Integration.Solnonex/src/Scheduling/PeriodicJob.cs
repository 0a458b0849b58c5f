using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Scheduling
{
    /// <summary>
    /// Таймер. Запускает задачу через определенный интервал времени.
    /// </summary>
    partial class PeriodicJob : IDisposable
    {
        private readonly TimeSpan interval;
        private CancellationTokenSource cancellation;
        private Func<CancellationToken, Task> callback;

        /// <summary>
        /// Устанавливает метод, который выполняется таймером
        /// </summary>
        public PeriodicJob WithWork(Func<CancellationToken, Task> action)
        {
            callback = action;
            return this;
        }

        /// <summary>
        /// Выполняет диспоза таймера
        /// </summary>
        public void Dispose()
        {
            cancellation?.Dispose();
        }

        /// <summary>
        /// Запуск обработки переданной команды по истечении интервала.
        /// </summary>
        /// <param name="callbackOnCancel">Обработка завершения работы таймера</param>
        public async Task Start(Action callbackOnCancel)
        {
            try
            {
                // Throws TaskCanceledException when Stop or a replacing Schedule cancels during
                // the wait, so the callback never runs and only the finally block executes.
                await Task.Delay(interval, cancellation.Token);

                // Covers a cancel that lands just as the delay completes, before the callback
                // starts.
                if (cancellation.IsCancellationRequested)
                    return;

                // Stop clears callback, so a job stopped after the delay skips the work here.
                if (callback != null)
                    await callback(cancellation.Token);
            }
            finally
            {
                // Runs on completion, cancellation or a throwing callback, so the registry always
                // drops the entry.
                callbackOnCancel();
            }
        }

        /// <summary>
        /// Отмена обработки таймера.
        /// </summary>
        public void Stop()
        {
            // Cancel throws ObjectDisposedException once Dispose has released the token source.
            cancellation.Cancel();
            callback = null;
        }
    }
}
