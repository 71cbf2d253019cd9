/*
 * Exposes one key slot of a MirevelDeviceModel to the grid, by a fixed zero-based index. Values
 * are read from and written to the model on every access, so Refresh and ApplyViewModel only raise
 * change notifications. The partition properties hold no data.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;


namespace SharpLib
{
	public class KeysViewModel : ModuleNotifyBase
	{
		private int _idx;
		private MirevelDeviceModel _model;
		private MirevelDeviceConfig _confRazdel;

		/// <summary>
		/// One-based number shown in the grid: slot 0 appears as 1.
		/// </summary>
		public int Index
		{
			get
			{
				return _idx + 1;
			}
		}
		
		public string KeyText
		{
			get
			{
				if (_model == null)
				{
					return "";
				}
				return _model.KeyTextGet(_idx);
			}
			set
			{
				if (_model == null)
				{
					return;
				}
				if (value == null)
				{
					return;
				}
				_model.KeyTextSet(_idx, value);
			}
		}

		public string KeyOwner
		{
			get
			{
				// Returns an empty string when there is no model, when the index is past the owner
				// array, or when the entry is null, so that binding never gets null.
				if (_model == null || _idx >= _model.KeyOwners.Length || _model.KeyOwners[_idx] == null)
				{
					return "";
				}
				return _model.KeyOwners[_idx];
			}
			set
			{
				if (_model == null)
				{
					return;
				}
				if (value == null)
				{
					return;
				}
				// Writes past the owner array are ignored.
				if (_idx >= _model.KeyOwners.Length)
				{
					return;
				}
				_model.KeyOwners[_idx] = value;
			}
		}


		/// <summary>
		/// A new empty list is built on every read.
		/// </summary>
		public List<string> RazdelItems
		{
			get
			{
				return new List<string>();
			}
		}

		public string RazdelItemSelected
		{
			get
			{
				return "";
			}
			set
			{
			}
		}

		public KeysViewModel(int idx)
		{
			_idx = idx;
		}

		/// <summary>
		/// Binds the row to a model, or unbinds it on null, and notifies the grid only when a model
		/// is set.
		/// </summary>
		public void ApplyViewModel(MirevelDeviceModel model)
		{
			_model = model;
			if (model != null)
			{
				_confRazdel = model.Config;
				OnPropertyChanged("KeyText");
				OnPropertyChanged("KeyOwner");
			}
		}
		
		public void Refresh()
		{
			OnPropertyChanged("KeyText");
			OnPropertyChanged("KeyOwner");
			OnPropertyChanged("RazdelItemSelected");
		}

		/// <summary>
		/// Single-shot tick handler: stops the timer and unsubscribes before raising the
		/// notification, so it fires only once per timer.
		/// </summary>
		private void OnTimer(object sender, EventArgs e)
		{
			DispatcherTimer ti = sender as DispatcherTimer;
			ti.Stop();
			ti.Tick -= OnTimer;
			OnPropertyChanged("RazdelItemSelected");
		}
	}

}
