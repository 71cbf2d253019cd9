using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Результат команды протокола обмена с устройством (ProtoMsrv): байт состояния ответа
    /// устройства; Timeout и Cancelled получаются на стороне программы без ответа устройства.
    /// </summary>
    public enum MsrvCommandResult : byte
    {
        [Description("ОК")]
        Ok = 0,
        /// <summary>Ошибка выполнения; данные ответа - текст ошибки (UTF-8)</summary>
        [Description("Ошибка выполнения команды")]
        Error = 1,
        [Description("Модуль RS-485 не отвечает")]
        DevNoAnswer = 2,
        [Description("Команда выполняется")]
        InProgress = 3,
        [Description("Неверный пароль связи")]
        WrongPassword = 4,
        [Description("Требуется вход по паролю связи")]
        NotSignedIn = 5,
        [Description("Неизвестная команда")]
        UnknownCmd = 6,
        [Description("Блок не поддерживается устройством")]
        UnknownBlock = 7,
        [Description("Неверный формат запроса")]
        BadFormat = 8,
        [Description("Нет ответа от устройства")]
        Timeout = 254,
        [Description("Операция отменена пользователем")]
        Cancelled = 255
    }

    /// <summary>
    /// Тексты результатов команд протокола обмена с устройством
    /// </summary>
    public static class MsrvCommand
    {
        public static string GetText(MsrvCommandResult result)
        {
            return result.ToText();
        }
    }
}
