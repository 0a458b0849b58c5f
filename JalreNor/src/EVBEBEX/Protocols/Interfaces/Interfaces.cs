using System;
using EVBEBEX.Protocols.Arguments;

namespace EVBEBEX.Protocols.Interfaces
{
    /// <summary>
    /// A receiver: raises the packets it gets from panels.
    /// </summary>
    public interface IProtocol
    {
        /// <summary>
        /// ReceiveData carries events seen for the first time; ReceiveDataDouble carries events the
        /// receive tracker matched within FilterTimeout.
        /// </summary>
        event ReceiveEventHadler ReceiveData;
        event ReceiveEventHadler ReceiveDataDouble;
        event CommandStatusHadler StatusData;
        event ServerStatusHandler ServerStatus;
        event EventHandler<DataErrorArgs> ErrorMessage;
        event EventHandler<DataStreamArgs> DataStream;

        ProtocolType DataType { get; }
        ConnectionType SettingType { get; }
        /// <summary>
        /// In the receivers shown, this count rises for every parsed record, duplicates included.
        /// </summary>
        int ReceivePacket { get; }
        bool CommandsArm { get; }
        bool CommandsOuts { get; }
        bool IsListening { get; }
        /// <summary>
        /// FilterTimeout and FilterOnlyMain are passed unchanged to the tracker's AddOrRefresh for
        /// each record.
        /// </summary>
        int FilterTimeout { get; set; }
        bool FilterOnlyMain { get; set; }
        /// <summary>
        /// The Surgard receiver passes this flag to its record parser; the OkoUkr receiver does not
        /// read it.
        /// </summary>
        bool NumberIsHEX { get; set; }
        int HeartbeatInterval { get; set; }
        int Tag { get; set; }

        void Start();
        void Stop();
    }

    public interface ISettingTcpServer
    {
        int ServerPort { get; set; }

        void Start(int port);
    }

    public interface ISettingCom
    {
        string ComPort { get; set; }
        int ComSpeed { get; set; }

        void Start(string port, int speed);
    }

    /// <summary>
    /// A sender: passes packets on to a station.
    /// </summary>
    public interface IProtocolClient
    {
        event ClientStatusHandler ClientStatus;
        event SendStatusHadler SendStatus;
        event EventHandler<DataErrorArgs> ErrorMessage;
        event EventHandler<DataStreamArgs> DataStream;

        ProtocolType DataType { get; }
        ConnectionType SettingType { get; }
        bool IsClientStart { get; }
        bool IsClientConnected { get; }
        int Tag { get; set; }

        void Connect();
        void Disconnect();
        void Send(ItemMainPacket data);
    }

    public interface ISettingTcpClient
    {
        string ServerHost { get; set; }
        int ServerPort { get; set; }

        void Connect(string host, int port);
    }

    public interface ICommandArm
    {
        void CommandToArm(string object_number);
        void CommandToArm(string object_number, int user);
        void CommandToArm(string object_number, int section, int user);
        void CommandToDisarm(string object_number);
        void CommandToDisarm(string object_number, int user);
        void CommandToDisarm(string object_number, int section, int user);
    }

    public interface ICommandOut
    {
        void CommandOutOn(string object_number, int out_number);
        void CommandOutOff(string object_number, int out_number);
    }
}
