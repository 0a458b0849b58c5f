namespace EVBEBEX.VoiceMenu.Enums;

/// <summary>
/// Перечисление пунктов голосового меню.
/// </summary>
public enum MenuAction
{
    /// <summary>
    /// Произнести какую-либо фразу.
    /// </summary>
    Speak,
    /// <summary>
    /// Выбор в зависимости от нажатия клавиши.
    /// </summary>
Сhoice,
    /// <summary>
    /// Принимает данные.
    /// </summary>
Input
}
