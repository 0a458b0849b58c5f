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

namespace Scheduling.Registry
{
    class JobRegistry : IDisposable
    {
        readonly ConcurrentDictionary<object, PeriodicJob> _Items = new ConcurrentDictionary<object, PeriodicJob>();

        /// <summary>
        /// Добавление таймера в коллекцию
        /// </summary>
        /// <param name="key">Ключ таймера</param>
        /// <param name="interval">Интервал</param>
        /// <param name="callback">Задача</param>
        public void Schedule(object key, TimeSpan interval, Func<CancellationToken, Task> callback)
        {
            // Replacing a key cancels its earlier job first, so at most one job per key is
            // pending.
            Remove(key);
            var timer = new PeriodicJob(interval).WithWork(callback);

            // Remove just cleared the key, but a concurrent Schedule for the same key can win,
            // leaving this job unregistered yet still started.
            _Items.TryAdd(key, timer);

            // Not awaited: Schedule returns at once. The cleanup removes only this job's own
            // entry, so an old job that finishes late leaves a newer job under the same key.
            timer.Start(() =>
            {
                if (((ICollection<KeyValuePair<object, PeriodicJob>>)_Items).Remove(new KeyValuePair<object, PeriodicJob>(key, timer)))
                    timer.Stop();
            });
        }

        /// <summary>
        /// Удаление таймера по указанному ключу
        /// </summary>
        /// <param name="key">Ключ таймера</param>
        private void Remove(object key)
        {
            if (_Items.TryRemove(key, out var timer))
            {
                timer.Stop();
            }
        }

        /// <summary>
        /// Количество таймеров в коллекции
        /// </summary>
        public int GetCount() => _Items.Count;

        /// <summary>
        /// Выполняет освобождение всех таймеров в коллекции
        /// </summary>
        public void Dispose()
        {
            // A snapshot lets jobs be stopped after clearing; their finally callbacks then find no
            // entry to remove.
            var timers = _Items.Values.ToArray();
            _Items.Clear();
            foreach (var timer in timers)
            {
                timer.Stop();
            }
        }
    }
}
