/*
 * Presents one of two fixed power inputs as a bindable row: index 0 stands for the
 * sib_Power24/Power4 source-channel pair, and any other index for User1/Power5. Name comes from
 * Telem2InputIndexer, while FlagTelemetry reads and edits the device model's
 * BlockSibTelem2Channels block. The FlagTelemetry setter either takes a telemetry slot for the
 * pair or resets the slot the pair already holds, and it marks the blocks it changes as dirty. The
 * model arrives after construction through ApplyViewModel. Until then FlagTelemetry reads false
 * and ignores writes.
 */
using System;

namespace SharpLib
{
	//
	// ModuleNotifyBase. 
	// Наследуем модель не от полной, а от ограниченной модели из-за одной задачи:
	// Модель Odometer (версия со счетчиком) не может использоваться в PowerSourceViewModel
	// (будут циклические перехватчики). Это даст StackOverFlow при создании Odometer!!!!
	// 
	// т.к. объекты конфигурации сами выполняют отслеживания модификаций, можно использовать
	// наследование именно от ограниченной модели, без потери возможности отслеживать модификации 
	// при работе с классом!
	//
	public class PowerSourcesViewModel : ModuleNotifyBase
	{
		/// <summary>
		/// Fixed by the constructor; it decides which source/channel pair every member below works
		/// with.
		/// </summary>
		private int _index = 0;
		private MirevelDeviceModel _model = null;
		public int Index
		{
			get
			{
				return _index;
			}
		}
		
		public string Name
		{
			get
			{
				// Only indexes 0 and 1 get a name and any other index yields an empty string,
				// whereas FlagTelemetry treats every nonzero index as the User1/Power5 pair.
				if (_index == 0)
				{
					return Telem2InputIndexer.GetNameByIndexes
						(
						(byte)TelemetryChannelSource.sib_Power24,
						(byte)TelemetryChannelIndex.Power4
						);
				}
				else if (_index == 1)
				{
					return Telem2InputIndexer.GetNameByIndexes
						(
						(byte)TelemetryChannelSource.User1,
						(byte)TelemetryChannelIndex.Power5
						);
				}
				return "";
			}
		}

		public bool FlagTelemetry
		{
			get
			{
				// The model or its channel block may be absent; in that case the pair counts as
				// not selected.
				if (_model != null && _model.Config.BlockSibTelem2Channels != null)
				{
					int iselected;
					if (_index == 0)
					{
						iselected = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet
							(
							(byte)TelemetryChannelSource.sib_Power24,
							(byte)TelemetryChannelIndex.Power4
							);
					}
					else
					{
						iselected = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet
							(
							(byte)TelemetryChannelSource.User1,
							(byte)TelemetryChannelIndex.Power5
							);
					}
					// TelemetryChannelIndexGet returns the slot the pair occupies, so a slot of 0
					// or more means telemetry is enabled and a negative value means it is not.
					return iselected >= 0;
				}

				return false;

			}

			set
			{
				if (_model != null && _model.Config.BlockSibTelem2Channels != null)
				{
					if (value)
					{
						int idx=-1;
						if (_index == 0)
						{
							idx = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexSet
								(
								(byte)TelemetryChannelSource.sib_Power24,
								(byte)TelemetryChannelIndex.Power4
								);
						}
						else
						{
							idx = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexSet
								(
								(byte)TelemetryChannelSource.User1,
								(byte)TelemetryChannelIndex.Power5
								);
						}
						// A negative result means no slot could be given to the pair; the user
						// sees the limit message and the block is left unmarked.
						if (idx < 0)
						{
							WindowMessageBox.ShowError("Контроль телеметрии допускается максимум по 15 параметрам");
							return;
						}
						_model.Config.BlockSibTelem2Channels.IsDirty = true;
					}
					else
					{
						int iselected = 0;
						if (_index == 0)
						{
							iselected = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet
								(
								(byte)TelemetryChannelSource.sib_Power24,
								(byte)TelemetryChannelIndex.Power4
								);
						}
						else
						{
							iselected = _model.Config.BlockSibTelem2Channels.TelemetryChannelIndexGet
								(
								(byte)TelemetryChannelSource.User1,
								(byte)TelemetryChannelIndex.Power5
								);
						}

						// The slot number indexes both TelemChannels and the BlockSibTelem2 Filter
						// array, so clearing resets the channel entry and the filter at the same
						// position. If the pair holds no slot, nothing changes.
						if (iselected >= 0)
						{
							_model.Config.BlockSibTelem2Channels.TelemChannels[iselected].Factory();
							_model.Config.BlockSibTelem2Channels.IsDirty = true;

							// The filter block is optional; the channel entry is reset even
							// without it.
							if (_model.Config.BlockSibTelem2 != null)
							{
								_model.Config.BlockSibTelem2.Filter[iselected].Factory();
								_model.Config.BlockSibTelem2.IsDirty = true;
							}
						}
					}
				}
			}
		}
		public PowerSourcesViewModel(int idx)
		{
			_index = idx;
		}
		public void ApplyViewModel(MirevelDeviceModel model)
		{
			_model = model;

			// Passing null only clears _model and raises no notifications, so bound views keep
			// showing their last values.
			if (model != null)
			{
				OnPropertyChanged("Index");
				OnPropertyChanged("Name");
				OnPropertyChanged("FlagTelemetry");
			}
		}

	}
}
