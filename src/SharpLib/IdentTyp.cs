/*
 * Four identification methods, each with a fixed number from 0 to 3 and a Russian display name in
 * its Description attribute.
 */
using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Способ идентификации пользователя при постановке/снятии
    /// </summary>
    public enum IdentTyp
    {
        [Description("Нет")]
        None = 0,
        [Description("Электронный ключ")]
        Touch = 1,
        [Description("Выключатель")]
        Switcher = 2,
        [Description("Клавиатура")]
        Keyboard = 3
    }
}
