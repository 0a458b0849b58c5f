namespace EVBEBEX.VoiceMenu.Enums;

/// <summary>
/// Определяет направление звонка.
/// </summary>
public enum CallDirection
{
    /// <summary>
    /// Входящий звонок
    /// </summary>
    IncomingCall,
    /// <summary>
    /// Исходящий звонок
    /// </summary>
    OutcomingCall
}
