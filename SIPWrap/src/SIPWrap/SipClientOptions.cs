namespace SIPWrap;

/// <summary>
///     SIP client options
/// </summary>
public class SipClientOptions
{
    /// <summary>
    ///     SIP server host name [required]
    /// </summary>
    /// <example>127.0.0.1</example>
    public string ServerHost { get; set; } = string.Empty;

    /// <summary>
    ///     SIP server port, default is 5060 [required]
    /// </summary>
    /// <example>5060</example>
    public int ServerPort { get; set; } = 5060;

    /// <summary>
    ///     Preferred outbound server to use.
    /// </summary>
    /// <example>127.0.0.1</example>
    public string OutboundServer { get; set; }

    /// <summary>
    ///     SIP ACC user credential [required]
    /// </summary>
    /// <example>201</example>
    public string User { get; set; } = string.Empty;

    /// <summary>
    ///     SIP ACC password [required]
    /// </summary>
    /// <example>********</example>
    public string Password { get; set; } = string.Empty;

    /// <summary>
    ///     Authentication id is an id for authenticating to SIP server.
    /// </summary>
    public string AuthId { get; set; } = string.Empty;

    /// <summary>
    ///     Whether to send HOLD response on incoming calls. If set to false, we will
    ///     accept the call as server,
    ///     but playback will be disabled.
    /// </summary>
    public bool HoldResponse { get; set; } = false;

    /// <summary>
    ///     After inbound call is initiated, we will send hold/unhold response code. How long
    ///     SIP signal must wait until sending unhold response? If present, task will
    ///     have to be stopped/cancelled by the caller process.
    /// </summary>
    public int HoldTimeout { get; set; } = 2000;

    /// <summary>
    ///     User agent string. Default one will be assigned is empty.
    /// </summary>
    public string UserAgent { get; set; } = string.Empty;

    /// <summary>
    ///     Register ACC expiration timeout in seconds. Default is 3600 seconds (1 hour).
    /// </summary>
    public int RegExpire { get; set; } = 3600;

    /// <summary>
    ///     Where to write internal PJSIP message log file.
    /// </summary>
    public string LogPath { get; set; } = string.Empty;

    /// <summary>
    ///     PJSIP log level. Lower number will produce the least message to the log file.
    /// </summary>
    public int LogLevel { get; set; } = 4;

    /// <summary>
    ///     How long to wait (in milliseconds) for user to press a key before invoking call hangup action.
    /// </summary>
    public int DtmfFilterTimeout { get; set; } = 200;
}
