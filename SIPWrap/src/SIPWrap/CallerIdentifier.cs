namespace SIPWrap;

/// <summary>
///     Information about the inbound call caller.
/// </summary>
public class CallerIdentifier
{
    /// <summary>
    ///     Caller identity.
    /// </summary>
    public string Value { get; set; }

    /// <summary>
    ///     SIP URI.
    /// </summary>
    public string Sip { get; set; }

    /// <summary>
    ///     Phone number.
    /// </summary>
    public string Phone { get; set; }

    /// <inheritdoc />
    public override string ToString()
    {
        // Only Value is returned, so Sip and Phone never show in the text form; an unset Value
        // gives null.
        return Value;
    }
}
