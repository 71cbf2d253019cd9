/*
 * Provides one row of a network status table, fixed at construction to a modem index and a net
 * index. Every getter recomputes its value from that modem's diagnostic block, found through
 * GetBlockModem, each time it is read. ApplyViewModel stores the model and raises change
 * notifications for all displayed properties so bound views re-read them. The block's Net field
 * picks the active net: 0 makes rows with net index 0 show live data, and any other value makes
 * rows with net index 1 show it. The IMSI and IMEI getters also copy what they read into the model
 * so it remains visible before the next read.
 */
using System.Windows;
using System.Windows.Controls;

namespace SharpLib
{
  public class StiNetsViewModel : ModuleNotifyBase
  {
    int _idxMdm;
    int _idxNet;
    MirevelDeviceModel _model;

    /// <summary>
    /// Only the (0, 0) row is the main one; both (0, 1) and (1, 0) read as reserve.
    /// </summary>
    public string No
    {
      get
      {
        if ((_idxMdm == 0) && (_idxNet == 0))
        {
          return "Основная";
        }
        return "Резервная";
      }
    }

    /// <summary>
    /// Traced for the first modem with Net 0 after a read: row (0, 0) shows active when State is
    /// Ready, or the modem state text otherwise, while row (0, 1) shows inactive. If Net is any
    /// nonzero value the roles swap. Before the first read every row asks the user to press
    /// refresh.
    /// </summary>
    public string State
    {
      get
      {
        var blockModem = GetBlockModem();
        if (blockModem == null)
        {
          return "";
        }
        if (blockModem.Net == 0)
        {
          if (blockModem.IsReadAtLeastOnce == true)
          {
            if (_idxNet == 0)
            {
              if (blockModem.State == DiagModemState.Ready)
              {
                return "Активна";
              }
              return "Модем: " + Attributes.ToText(blockModem.State);
            }
            return "Не активна";
          }
          return "Нажмите 'Обновить'";
        }

        if (blockModem.IsReadAtLeastOnce == true)
        {
          if (_idxNet == 1)
          {
            if (blockModem.State == DiagModemState.Ready)
            {
              return "Активна";
            }
            return "Модем: " + Attributes.ToText(blockModem.State);
          }
          return "Не активна";
        }
        return "Нажмите 'Обновить'";
      }
    }

    /// <summary>
    /// Same active-net selection as State. It returns the task text only for the active row, and an
    /// empty string for the inactive row or before a read.
    /// </summary>
    public string Task
    {
      get
      {
        var blockModem = GetBlockModem();
        if (blockModem == null)
        {
          return "";
        }

        if (blockModem.Net == 0)
        {
          if (blockModem.IsReadAtLeastOnce == true)
          {
            if (_idxNet == 0)
            {
              return Attributes.ToText(blockModem.Task);
            }
            return "";
          }
          return "";
        }

        if (blockModem.IsReadAtLeastOnce == true)
        {
          if (_idxNet == 1)
          {
            return Attributes.ToText(blockModem.Task);
          }
          return "";
        }
        return "";
      }
    }

    /// <summary>
    /// Raw Csq number for the active row only; empty otherwise.
    /// </summary>
    public string SignalPower
    {
      get
      {
        var blockModem = GetBlockModem();
        if (blockModem == null)
        {
          return "";
        }

        if (blockModem.Net == 0)
        {
          if (blockModem.IsReadAtLeastOnce == true)
          {
            if (_idxNet == 0)
            {
              return blockModem.Csq.ToString();
            }
            return "";
          }
          return "";
        }

        if (blockModem.IsReadAtLeastOnce == true)
        {
          if (_idxNet == 1)
          {
            return blockModem.Csq.ToString();
          }
          return "";
        }
        return "";
      }
    }

    /// <summary>
    /// Buckets Csq into 0–5 bars for the active row: 0 gives 0, 1–4 give 1, 5–9 give 2, 10–14 give
    /// 3, 15–19 give 4, and 20–31 give 5. A value of 32 or more gives 0. For example, Csq 12 gives
    /// 3 bars. Inactive rows and unread blocks give 0.
    /// </summary>
    public sbyte SignalPowerSticks
    {
      get
      {
        var blockModem = GetBlockModem();
        if (blockModem == null)
        {
          return 0;
        }

        if (blockModem.Net == 0)
        {
          if (blockModem.IsReadAtLeastOnce == true)
          {
            if (_idxNet == 0)
            {
              if (blockModem.Csq == 0)
              {
                return 0;
              }
              if (blockModem.Csq < 5)
              {
                return 1;
              }
              if (blockModem.Csq < 10)
              {
                return 2;
              }
              if (blockModem.Csq < 15)
              {
                return 3;
              }
              if (blockModem.Csq < 20)
              {
                return 4;
              }
              if (blockModem.Csq < 32)
              {
                return 5;
              }
              return 0;
            }
            return 0;
          }
          return 0;
        }

        if (blockModem.IsReadAtLeastOnce == true)
        {
          if (_idxNet == 1)
          {
            if (blockModem.Csq == 0)
            {
              return 0;
            }
            if (blockModem.Csq < 5)
            {
              return 1;
            }
            if (blockModem.Csq < 10)
            {
              return 2;
            }
            if (blockModem.Csq < 15)
            {
              return 3;
            }
            if (blockModem.Csq < 20)
            {
              return 4;
            }
            if (blockModem.Csq < 32)
            {
              return 5;
            }
            return 0;
          }
          return 0;
        }
        return 0;
      }
    }

    public string Imsi
    {
      get
      {
        var blockModem = GetBlockModem();
        if (blockModem == null)
        {
          return "";
        }
        // After a read, the getter also copies IMSI into the model so it can be shown later,
        // before the next read; the main row keeps it in the first slot, a reserve row in the second.
        if (blockModem.IsReadAtLeastOnce == true)
        {
          if ((_idxMdm == 0) && (_idxNet == 0))
          {
            _model.Imsi1 = blockModem.Imsi1;
          }
          else
          {
            // Every non-main row stores into Imsi2. The second modem's row (net index 0) takes
            // that block's Imsi1, while the first modem's reserve row takes Imsi2.
            _model.Imsi2 = (_idxNet == 0) ? blockModem.Imsi1 : blockModem.Imsi2;
          }

          // The returned IMSI is chosen by net index alone, independent of which net is active.
          if (_idxNet == 0)
          {
            return blockModem.Imsi1;
          }
          return blockModem.Imsi2;
        }
        else
        {
          // Without a read, falls back to whatever an earlier read saved in the model.
          if ((_idxMdm == 0) && (_idxNet == 0))
          {
            return _model.Imsi1;
          }
          return _model.Imsi2;
        }
      }
      // Assignments are accepted and ignored.
      set
      {
      }
    }

    public string Imei
    {
      get
      {
        var blockModem = GetBlockModem();
        if (blockModem == null)
        {
          return "";
        }
        if (blockModem.IsReadAtLeastOnce == true)
        {
          if ((_idxMdm == 0) && (_idxNet == 0))
          {
            // One modem block reports one IMEI; it is saved under the slot matching this row's
            // number: the main row's in the first, a reserve row's in the second.
            _model.Imei1 = blockModem.Imei;
          }
          else
          {
            _model.Imei2 = blockModem.Imei;
          }

          // Unlike State and Task, the IMEI is returned for both rows of a modem whether or not
          // their net is active.
          return blockModem.Imei;
        }
        else
        {
          if ((_idxMdm == 0) && (_idxNet == 0))
          {
            return _model.Imei1;
          }
          return _model.Imei2;
        }
      }
      set
      {
      }
    }

    public StiNetsViewModel(int idxMdm, int idxNet)
    {
      _idxMdm = idxMdm;
      _idxNet = idxNet;
    }

    /// <summary>
    /// With a null model no notification is raised. GetBlockModem then returns null, so getters
    /// yield an empty string or 0.
    /// </summary>
    public void ApplyViewModel(MirevelDeviceModel model)
    {
      _model = model;
      if (model != null)
      {
        OnPropertyChanged("No");
        OnPropertyChanged("State");
        OnPropertyChanged("Task");
        OnPropertyChanged("SignalPower");
        OnPropertyChanged("SignalPowerSticks");
        OnPropertyChanged("Imsi");
        OnPropertyChanged("Imei");
      }
    }

    /// <summary>
    /// Modem index 0 selects BlockModem1 and any other index selects BlockModem2. Returns null when
    /// there is no model, and callers treat a null block as nothing to show.
    /// </summary>
    MirevelDiagBlockModem GetBlockModem()
    {
      MirevelDiagBlockModem blockModem = null;
      if (_model != null)
      {
        if (_idxMdm == 0)
        {
          blockModem = _model.Diag.BlockModem1;
        }
        else
        {
          blockModem = _model.Diag.BlockModem2;
        }
      }
      return blockModem;
    }
  }
}
