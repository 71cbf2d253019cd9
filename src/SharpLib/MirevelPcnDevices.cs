namespace SharpLib
	{
/////////////////////////////////////////////////////////////////////////////////
//
// ПЦН: объект прибора, подключенного к ПЦН
//
/////////////////////////////////////////////////////////////////////////////////

public class MirevelPcnDevices
	{
	/// <summary>
	/// The serial is the identity key. The manager matches panels only by this value.
	/// </summary>
	public uint		Serial				{ get; set; }

	/// ON-LINE подключение
	public MirevelOnline	Online			{ get; set; }
	/// Устройство Found-ПЦН-обнаружено
	public bool			Found			{ get; set; }
	/// ON-LINE подключение - Online-состояние изменилось
	public bool			OnlineChanged	{ get; set; }
	// Тип устройства
	public MirevelDeviceTyp DevTyp		{ get; set; }

	// Конструктор
	public MirevelPcnDevices(uint serial, MirevelOnline online, MirevelDeviceTyp devTyp)
		{
		Serial			= serial;
		Online			= online;
		// A new entry starts as found and changed, so the update step raises an event for it in
		// the same pass it is added.
		Found			= true;
		OnlineChanged	= true;
		DevTyp			= devTyp;
		}
	};



}
