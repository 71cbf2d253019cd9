using System;

namespace SharpLib
{
    /// <summary>
    /// Формат отметки времени
    /// </summary>
    public enum TimeStampFormat
    {
        DateTime,
        Time
    }

    /// <summary>
    /// Текущее время в виде текста
    /// </summary>
    public static class Time
    {
        public static string NowToStr(TimeStampFormat format)
        {
            DateTime now = DateTime.Now;
            if (format == TimeStampFormat.Time)
                return now.ToString("HH:mm:ss");
            return now.ToString("dd.MM.yyyy HH:mm:ss");
        }
    }
}
