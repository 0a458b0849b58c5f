/*
 * Holds an outgoing queue of QueuedMessage entries and the subscriber lists for send-status and
 * receive events. Callers add entries, read the head with PeekFirstMessage, then report its
 * outcome with DispatchPendingSend or FailPendingSend. Those two methods remove entries and raise
 * a Send or Error status per GetMessageId() group, and both reset Revision to 0 on exit, even when
 * they throw. ParseIncomingMessages turns raw bytes into MessageIn objects and hands each one to
 * the receive handlers. Every event runs on a thread-pool task, so handlers execute off the
 * caller's thread.
 */
using CYSANIX.GSM;
using CYSANIX.GSM.Messages;
using Localization;
using Q2xuZHOtRGUYBRc3Zp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telephony.Parsing;

namespace Messaging {
    class MessageHub {
        /// <summary>
        /// These multicast fields change only through the compare-and-swap loops below, never under
        /// the Messages lock.
        /// </summary>
        MessageSendStatusHandler sendStatusHandlers;
        MessageReceiveHandler receiveHandlers;

        /// <summary>
        /// The list object is also the lock target for queue changes, so replacing it through
        /// SetMessages changes which object later calls lock on.
        /// </summary>
        List<QueuedMessage> Messages { get; set; }
        bool Paused { get; set; }

        int Revision { get; set; }

        public MessageHub() {
            Messages = new List<QueuedMessage>();
        }

        public void ClearMessages() {

            lock (Messages) {
                Messages.Clear();
            }

        }

        public void AddMessage(QueuedMessage e) {
            lock (Messages) {
                Messages.Add(e);
            }
        }

        public void AddMessages(List<QueuedMessage> e) {
            lock (Messages) {
                // The whole batch is appended under one lock, so other threads see either none of
                // it or all of it.
                Messages.AddRange(e.ToArray());
            }
        }

        /// <summary>
        /// Returns the head without removing it, or null when the queue is empty. The entry stays
        /// queued until DispatchPendingSend or FailPendingSend removes it.
        /// </summary>
        public QueuedMessage PeekFirstMessage() {
            lock (Messages) {
                if (Messages.Count() <= 0) {
                    return null;
                };
                return Messages[0];
            }
        }

        public void DispatchPendingSend() {
            try {
                // The head is read, removed and the rest searched under one lock, so another
                // thread cannot change the queue in between.
                lock (Messages) {
                    // With ids [7, 7, 3], the first call removes one 7 and raises nothing, because
                    // another 7 remains. The second call removes the last 7 and raises Send for 7.
                    if (Messages.Count() > 0) {
                        var message = Messages[0];
                        Messages.RemoveAt(0);

                        // A Send status is raised only when no other queued entry has the same
                        // GetMessageId() value, so entries sharing a value report once, after the
                        // last of them leaves the queue. Entries whose value is -1 raise no event.
                        if (message.GetMessageId() != -1 && Messages.Find(e => e.GetMessageId() == message.GetMessageId()) == null) {
                            Task.Factory.StartNew(() => {
                                // The field is copied to a local before the null check, so a
                                // concurrent removal cannot null it between the check and the
                                // call. Because the event runs as a pool task, its order relative
                                // to other events is not fixed.
                                var handler = sendStatusHandlers;
                                if (handler != null) {
                                    handler(this, new SendStatusArg(MessageSendStatus.Send, message.GetMessageId()));
                                }
                            });
                        }

                    }
                }
            } finally {
                // Revision is cleared even if an exception leaves the lock early.
                SetRevision(0);
            }
        }

        public void FailPendingSend() {
            try {
                // The head is read and its group removed under one lock, as in
                // DispatchPendingSend.
                lock (Messages) {
                    if (Messages.Count() > 0) {
                        var message = Messages[0];
                        if (message.GetMessageId() != -1) {
                            // On failure every entry sharing the head's GetMessageId() value is
                            // dropped together, so the rest of that group is never sent, and a
                            // single Error status is raised.
                            Messages.RemoveAll(e => e.GetMessageId() == message.GetMessageId());

                            Task.Factory.StartNew(() => {
                                var handler = sendStatusHandlers;
                                if (handler != null) {
                                    handler(this, new SendStatusArg(MessageSendStatus.Error, message.GetMessageId()));
                                }
                            });

                        } else {
                            // An entry whose id is -1 is removed alone and raises no event.
                            Messages.RemoveAt(0);
                        }

                    }
                }
            } finally {
                SetRevision(0);
            }

        }

        public void ParseIncomingMessages(byte[] e) {

            var records = (string[])CallerIdParser.SplitRecords(e);
            for (var id = 0; id < records.Length; id++) {
                var record = records[id];
                // Removes each occurrence of the DecryptStringAt(2274) string that has a newline
                // on each side, then trims surrounding whitespace.
                var text = record.Replace(Environment.NewLine + (string)AssemblyCryptoHelper.DecryptStringAt(2274) + Environment.NewLine, string.Empty).Trim();
                var message = MessageIn.build(text);

                // A null result means the record did not build into a message, so it is skipped
                // without an event.
                if (message != null) {
                    Task.Factory.StartNew(() => {
                        var handler = receiveHandlers;
                        if (handler != null) {
                            handler(this, message);
                        }
                    });
                }

                // The pause follows every record, whether it built or not, so four records hold
                // the caller for about two seconds plus parsing time.
                Thread.Sleep(500);
            }

        }

        /// <summary>
        /// Reads the field, builds a combined delegate, and stores it only if the field still holds
        /// what was read. If another thread changed it meanwhile, CompareExchange returns the newer
        /// value and the loop retries from it. Combining with a null field yields the handler
        /// alone.
        /// </summary>
        public void AddSendStatusHandler(MessageSendStatusHandler handler) {
            MessageSendStatusHandler original;
            MessageSendStatusHandler current = this.sendStatusHandlers;
            MessageSendStatusHandler combined;
            do {
                original = current;
                combined = (MessageSendStatusHandler)Delegate.Combine(original, handler);
                current = Interlocked.CompareExchange(ref this.sendStatusHandlers, combined, original);
            } while ((object)original != (object)current);
        }

        /// <summary>
        /// Uses the same retry loop with Delegate.Remove, which drops the last matching occurrence
        /// and leaves the list unchanged if the handler is absent.
        /// </summary>
        public void RemoveSendStatusHandler(MessageSendStatusHandler handler) {
            MessageSendStatusHandler original;
            MessageSendStatusHandler current = this.sendStatusHandlers;
            MessageSendStatusHandler reduced;
            do {
                original = current;
                reduced = (MessageSendStatusHandler)Delegate.Remove(original, handler);
                current = Interlocked.CompareExchange(ref this.sendStatusHandlers, reduced, original);
            } while ((object)original != (object)current);
        }

        /// <summary>
        /// Uses the same compare-and-swap loop for the receive handlers.
        /// </summary>
        public void AddReceiveHandler(MessageReceiveHandler handler) {
            MessageReceiveHandler original;
            MessageReceiveHandler current = this.receiveHandlers;
            MessageReceiveHandler combined;
            do {
                original = current;
                combined = (MessageReceiveHandler)Delegate.Combine(original, handler);
                current = Interlocked.CompareExchange(ref this.receiveHandlers, combined, original);
            } while ((object)original != (object)current);
        }

        public void RemoveReceiveHandler(MessageReceiveHandler handler) {
            MessageReceiveHandler original;
            MessageReceiveHandler current = this.receiveHandlers;
            MessageReceiveHandler reduced;
            do {
                original = current;
                reduced = (MessageReceiveHandler)Delegate.Remove(original, handler);
                current = Interlocked.CompareExchange(ref this.receiveHandlers, reduced, original);
            } while ((object)original != (object)current);
        }

        /// <summary>
        /// Reads the count without taking the lock.
        /// </summary>
        public int GetMessageCount() {
            return Messages.Count;
        }

        public int GetRevision() {
            return Revision;
        }

        /// <summary>
        /// Within this class it is only called, with 0, by the two outcome methods.
        /// </summary>
        public void SetRevision(int value) {
            Revision = value;
        }

        /// <summary>
        /// The flag is only stored here; nothing in this class reads it to hold back sending or
        /// receiving.
        /// </summary>
        public bool GetPaused() {
            return Paused;
        }

        public void SetPaused(bool value) {
            Paused = value;
        }

        /// <summary>
        /// Returns the live queue, not a copy, so changes made through it skip the lock unless the
        /// caller locks the same list.
        /// </summary>
        public List<QueuedMessage> GetMessages() {
            return Messages;
        }

        void SetMessages(List<QueuedMessage> e) {
            Messages = e;
        }
    }
}
