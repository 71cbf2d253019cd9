using System;
using System.Globalization;

namespace SharpLib
{
    /// <summary>
    /// Идентификатор устройства 1-Wire (электронный ключ Touch Memory, датчик температуры).
    /// ROM - 8 байт в порядке передачи по шине: байт 0 - код семейства, байты 1..6 - серийный
    /// номер, байт 7 - CRC8 (полином x^8 + x^5 + x^4 + 1) байтов 0..6.
    ///
    /// Текст ключа (режим 0) - 16 шестнадцатеричных цифр от байта 7 к байту 0, как номер на
    /// корпусе ключа: CRC, серийный номер, код семейства. 16 нулей - пустая ячейка.
    /// Код клавиатуры (режим 1) хранится в тех же 8 байтах числом (младший байт первым) и
    /// показывается десятичными цифрами, поэтому код не может начинаться с 0; пустая ячейка - "".
    /// Встроенная сенсорная клавиатура Mirag AXR-01 и AX4-01 вводит код из четырех цифр 1..4,
    /// который хранится в ячейке ключа так же, как код клавиатуры.
    /// </summary>
    public class DallasRomId
    {
        private const int SIZE = 8;

        // Наибольшее число цифр кода клавиатуры
        private const int PASSWORD_MAX_DIGITS = 8;

        private UInt64 _value64;

        /// <summary>
        /// ROM как число: байт 0 (код семейства) - младший
        /// </summary>
        public UInt64 Value64
        {
            get { return _value64; }
            set { _value64 = value; }
        }

        public DallasRomId()
        {
        }

        public DallasRomId(UInt64 value64)
        {
            _value64 = value64;
        }

        /// <summary>
        /// Текст 8 байт буфера с позиции offset: mode 0 - ROM (16 шестнадцатеричных цифр),
        /// mode 1 - код клавиатуры (десятичное число, "" для пустой ячейки)
        /// </summary>
        public static string KeyToStr(byte[] buffer, int offset, int mode)
        {
            if (buffer == null || buffer.Length < offset + SIZE)
                return "";
            if (mode == 1)
            {
                UInt64 value = 0;
                for (int i = SIZE - 1; i >= 0; i--)
                    value = (value << 8) | buffer[offset + i];
                return value == 0 ? "" : value.ToString(CultureInfo.InvariantCulture);
            }
            string text = "";
            for (int i = SIZE - 1; i >= 0; i--)
                text += buffer[offset + i].ToString("X2");
            return text;
        }

        /// <summary>
        /// 8 байт ключа из текста (обратное KeyToStr). Текст, который не разбирается, дает
        /// пустую ячейку (8 нулей).
        /// </summary>
        public static byte[] TextToKey(string text, int mode)
        {
            byte[] key = new byte[SIZE];
            string t = (text ?? "").Replace(" ", "");
            if (mode == 1)
            {
                UInt64 value;
                if (t.Length > 0 && UInt64.TryParse(t, NumberStyles.None, CultureInfo.InvariantCulture, out value))
                    Mem.PutByte64(key, 0, value, Endianess.Little);
                return key;
            }
            if (t.Length != SIZE * 2)
                return key;
            for (int i = 0; i < SIZE; i++)
            {
                byte b;
                if (!byte.TryParse(t.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out b))
                    return new byte[SIZE];
                key[SIZE - 1 - i] = b;
            }
            return key;
        }

        /// <summary>
        /// Проверка введенного ключа. Текст приводится к виду без пробелов в верхнем регистре.
        /// Допустимы: пустой текст (очистка ячейки), 16 нулей, ROM с верным CRC8, а для
        /// устройств со встроенной клавиатурой - код из четырех цифр 1..4.
        /// </summary>
        public static bool CheckKey(ref string text, MirevelDeviceTyp typ)
        {
            string t = (text ?? "").Replace(" ", "").ToUpperInvariant();
            text = t;
            if (t.Length == 0)
                return true;
            if (IsKeyTouchKeyboardString(t, typ))
                return true;
            if (t.Length != SIZE * 2)
                return false;
            foreach (char c in t)
            {
                if (Uri.IsHexDigit(c) == false)
                    return false;
            }
            byte[] key = TextToKey(t, 0);
            if (Mem.Compare(key, new byte[SIZE]))
                return true;
            return Crc8(key, 0, SIZE - 1) == key[SIZE - 1];
        }

        /// <summary>
        /// Проверка кода клавиатуры: от 1 до 8 цифр, первая не 0 (код хранится числом).
        /// Пустой текст допустим (очистка ячейки). Пробелы по краям убираются.
        /// </summary>
        public static bool CheckPassword(ref string text)
        {
            string t = (text ?? "").Trim();
            text = t;
            if (t.Length == 0)
                return true;
            if (t.Length > PASSWORD_MAX_DIGITS)
                return false;
            foreach (char c in t)
            {
                if (c < '0' || c > '9')
                    return false;
            }
            return t[0] != '0';
        }

        /// <summary>
        /// Ячейка ключа хранит код встроенной клавиатуры устройства (четыре цифры 1..4)
        /// </summary>
        public static bool IsKeyTouchKeyboardCode(byte[] buffer, MirevelDeviceTyp typ)
        {
            return IsKeyTouchKeyboardString(KeyToStr(buffer, 0, 1), typ);
        }

        /// <summary>
        /// Текст - код встроенной клавиатуры устройства: у Mirag AXR-01 и AX4-01 четыре цифры 1..4
        /// </summary>
        public static bool IsKeyTouchKeyboardString(string text, MirevelDeviceTyp typ)
        {
            if (typ != MirevelDeviceTyp.Mirag_AXR_01 && typ != MirevelDeviceTyp.Mirag_AX4_01)
                return false;
            if (text == null || text.Length != 4)
                return false;
            foreach (char c in text)
            {
                if (c < '1' || c > '4')
                    return false;
            }
            return true;
        }

        // CRC8 шины 1-Wire: полином 0x31, сдвиг вправо (0x8C), начальное значение 0
        private static byte Crc8(byte[] buffer, int offset, int count)
        {
            byte crc = 0;
            for (int i = 0; i < count; i++)
            {
                byte b = buffer[offset + i];
                for (int bit = 0; bit < 8; bit++)
                {
                    bool mix = ((crc ^ b) & 0x01) != 0;
                    crc >>= 1;
                    if (mix)
                        crc ^= 0x8C;
                    b >>= 1;
                }
            }
            return crc;
        }
    }
}
