using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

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
