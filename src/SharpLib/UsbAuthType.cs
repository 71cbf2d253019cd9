using System.ComponentModel;

namespace SharpLib
{
    /// <summary>
    /// Вид входа в устройство, подключенное по USB
    /// </summary>
    public enum UsbAuthType
    {
        [Description("Нет")]
        No,
        [Description("Открытый пароль")]
        Unencrypted,
        [Description("Шифрованный пароль")]
        Encrypted,
        [Description("Шифрованный, затем открытый пароль")]
        EncryptedThenUnencrypted
    }
}
