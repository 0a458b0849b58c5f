using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EVBEBEX.Protocols;
using EVBEBEX.Protocols.BaseClasses;
using EVBEBEX.Protocols.Interfaces;
using Microsoft.Extensions.Logging;
using TinyFactory.Background;

namespace JalreNor.Model.Threads
{
    /// <summary>
    /// The input threads (receivers on TCP ports) and output threads (Surgard senders) of the
    /// settings. Every main packet an input thread receives is handed to each enabled output.
    /// </summary>
    public class ThreadStateService : IThreadStateService, IHostedService
    {
        private readonly ILogger<ThreadStateService> _logger;
        private readonly List<(ThreadInputParameters Parameters, IProtocol Protocol)> _inputs;
        private readonly List<(ThreadOutputParameters Parameters, IProtocolClient Client)> _outputs;
        /// <summary>
        /// Shared by all inputs. It starts at 0, so the first relayed packet gets index 1, which
        /// the queue accepts as positive.
        /// </summary>
        private int _packetIndex;

        public ThreadStateService(AppSettings settings, ILogger<ThreadStateService> logger)
        {
            _logger = logger;
            // A sender is made for every output, enabled or not, so all of them appear in
            // GetOutputStates. Every sender uses Surgard, whatever the input protocol.
            _outputs = settings.OutputThreads
                .Select(o => (o, ProtocolsFactory.TcpSender(ProtocolType.Surgard, o.Server, o.Port)))
                .ToList();
            // The factory has no listener for some protocol types and gives null for them.
            _inputs = settings.InputThreads
                .Select(i => (i, ProtocolsFactory.TcpListener(i.Protocol, i.Port)))
                .Where(i => i.Item2 != null)
                .ToList();
            // Handlers are attached once here. Start and Stop neither add nor remove them, so a
            // restart does not relay twice.
            foreach (var input in _inputs)
                input.Protocol.ReceiveData += Relay;
        }

        /// <summary>
        /// Listeners start before outputs connect, so early packets can reach outputs that are not
        /// connected yet.
        /// </summary>
        public Task StartAsync(CancellationToken cancellationToken)
        {
            foreach (var input in _inputs)
                input.Protocol.Start();
            // Disabled outputs are never connected, yet StopAsync disconnects every output.
            foreach (var output in _outputs.Where(o => o.Parameters.Enabled))
                output.Client.Connect();
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            foreach (var input in _inputs)
                input.Protocol.Stop();
            foreach (var output in _outputs)
                output.Client.Disconnect();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Every enabled output gets the packet with the same index.
        /// </summary>
        private void Relay(object sender, ItemMainPacket packet)
        {
            // Only input protocols subscribe to Relay, so sender is always an IProtocol here.
            _logger.LogInformation("Received {Number} {Code} section {Section} zone {Zone} on {Protocol}",
                packet.Number, packet.Code, packet.Section, packet.Zone, ((IProtocol)sender).DataType);
            // The send queue takes only packets with a positive index that it does not hold yet.
            packet.IndexKey = Interlocked.Increment(ref _packetIndex);
            foreach (var output in _outputs.Where(o => o.Parameters.Enabled))
                output.Client.Send(packet);
        }

        /// <summary>
        /// ToList takes a snapshot of the values at the time of the call. The casts need listeners
        /// to be MainTcpServer and senders MainTcpClient, or they throw.
        /// </summary>
        public IEnumerable<ThreadInputStateDto> GetInputStates()
        {
            return _inputs.Select(i => new ThreadInputStateDto
            {
                Id = i.Parameters.Id,
                Name = i.Parameters.Name,
                Port = i.Parameters.Port,
                Status = i.Protocol.IsListening ? ThreadInputStatus.Listening : ThreadInputStatus.Stopped,
                Sessions = ((MainTcpServer)i.Protocol).SessionsManager.CountSession
            }).ToList();
        }

        public IEnumerable<ThreadOutputStateDto> GetOutputStates()
        {
            return _outputs.Select(o => new ThreadOutputStateDto
            {
                Id = o.Parameters.Id,
                Name = o.Parameters.Name,
                Host = o.Parameters.Server,
                Port = o.Parameters.Port,
                Status = o.Client.IsClientConnected ? ThreadOutputStatus.Connected : ThreadOutputStatus.Disconnected,
                Queue = ((MainTcpClient)o.Client).SendQueue.PacketCount()
            }).ToList();
        }
    }
}
