/*
 * Lists the device types this application can work with beyond configuring them, and defines plain
 * settings holders for serial, modem, host-and-token and TCP connections.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace SharpLib
{
	public class ThisAppSupportedDevices
	{
		// приложение может взаимодействоватьс с устройствами в автономном режиме (не только конфигурировать)
		static List<MirevelDeviceTyp> _listSupportedAlone;
		
		/// <summary>
		/// Filled once, with four device types, before the class is first used.
		/// </summary>
		static ThisAppSupportedDevices()
		{
			_listSupportedAlone = new List<MirevelDeviceTyp>();
			_listSupportedAlone.Add ( MirevelDeviceTyp.Mirag_DT_01 );
			_listSupportedAlone.Add ( MirevelDeviceTyp.Mirag_DT_02 );
			_listSupportedAlone.Add ( MirevelDeviceTyp.Mirag_DT_03 );
			_listSupportedAlone.Add ( MirevelDeviceTyp.Sibir_100 );
		}
		
		// Список устройств, с которыми можно работать в автономном режиме
		public static List<MirevelDeviceTyp> GetAlone()
		{
			// Returns a fresh list on each call, holding those entries of the fixed list that
			// GetAloneDevices also reports, in the fixed list's order; callers can change it
			// without touching the static list.
			List<MirevelDeviceTyp> list = new List<MirevelDeviceTyp>();
			List<MirevelDeviceTyp> aloneList = MirevelDeviceModelConst.GetAloneDevices();
			
			foreach ( var typ in _listSupportedAlone )
			{
				if ( aloneList.Contains(typ) )
				{
					list.Add(typ);
				}
			}
			
			return list;
		}
	}
	
	
	public class Rs232Connect
	{
		public string Port;
		public string Baudrate;
	}	
	
	public class ModemConnect
	{
		public string Port;
		public string Baudrate;
		public string InitString;
	}
	
	
	public class WiaConnect
	{
		public string Host;
		public string Token;
	}
	
	public class TcpConnect
	{
		public string Address;
		public string Port;
	}
}
