using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Результат записи пакета файла ПО (см. Sbin): байт результата в ответе загрузчика
    /// устройства; AnswerWrong получается на стороне программы, когда ответ не разобран.
    /// </summary>
    public enum SbinResult : byte
    {
        [Description("ОК")]
        Ok = 0,
        [Description("Файл ПО предназначен для другого типа устройства")]
        DeviceWrong = 1,
        [Description("Файл ПО предназначен для другой ревизии процессора")]
        ProcRevWrong = 2,
        [Description("Файл ПО отличается версией базы")]
        BaseWrong = 3,
        [Description("Неверный адрес пакета ПО")]
        AddrWrong = 4,
        [Description("Нарушен порядок пакетов ПО")]
        OrderWrong = 5,
        [Description("Ошибка контрольной суммы пакета ПО")]
        CrcWrong = 6,
        [Description("Ошибка контрольной суммы ПО, ПО не записано")]
        ImageCrcWrong = 7,
        [Description("Неверный формат пакета ПО")]
        FormatWrong = 8,
        [Description("Неверный ответ устройства на пакет ПО")]
        AnswerWrong = 255
    }
}
