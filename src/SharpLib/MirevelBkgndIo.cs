/*
 * Polls a device in the background. A 100 ms DispatcherTimer steps through a list of refresh
 * operations chosen for the current device model, running one at a time on a WindowWriteReadBase
 * worker. The tick handler is a small state machine: state 0 starts the current operation, state 1
 * waits for the worker to finish, and states from 2 up count a pause after a failure. Each
 * finished operation updates UpdateInfo and raises CallbackUpdateStatistics. Callers set ModelBkIo
 * and call RefreshCycleStart. RefreshCycleStop halts the timer and the worker.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System;

namespace SharpLib
{
    //***************************************************************
    public class MirevelBkgndIo
    {
        /// <summary>
        /// The model the current operation list was built for. Each tick compares it with ModelBkIo
        /// to detect a switch.
        /// </summary>
        private MirevelDeviceModel _model;
        private BkgndIoMode _tabMode;
        private WindowWriteReadBase _windowRefreshCycle;
        private DispatcherTimer _timerRefreshCycle;
        /// <summary>
        /// Index into _bkgndIoElementList of the operation that is running, or that will run next.
        /// </summary>
        private int _elementRefreshCycle;
        /// <summary>
        /// 0 means ready to start the next operation, 1 means waiting for the worker, and 2 to 30
        /// count pause ticks after a failed operation.
        /// </summary>
        private int _stateRefreshCycle;
        private List<MirevelBkgndIoElement> _bkgndIoElementList;

        /// <summary>
        /// Read on the next timer tick, but not while an operation is running. Setting it to null
        /// clears the list, so the timer keeps ticking but does nothing.
        /// </summary>
        public MirevelDeviceModel ModelBkIo                             { get; set; }

        /// <summary>
        /// Stays "---" until the first operation finishes.
        /// </summary>
        public string UpdateInfo                                      { get; set; }

        /// <summary>
        /// Reports whether the timer cycle is started, not whether an operation is running right
        /// now.
        /// </summary>
        public bool IsRefreshInProgress                               { get { return _timerRefreshCycle != null; } }

        public event MirevelMirevelBkgndIoHandler CallbackUpdateStatistics;

        //-----------------------------------------------------------
        public MirevelBkgndIo(BkgndIoMode tabMode)
        {
            ModelBkIo               = null;

            _tabMode                = tabMode;

            _model                  = null;
            _windowRefreshCycle     = null;
            _timerRefreshCycle      = null;
            _elementRefreshCycle    = 0;
            _stateRefreshCycle      = 0;
            _bkgndIoElementList     = new List<MirevelBkgndIoElement>();

            UpdateInfo              = "---";
        }

        //-----------------------------------------------------------
        private void RaiseEventCallbackUpdateStatistics(DeviceBaseOperation oper)
        {
            if (CallbackUpdateStatistics != null)
            {
                // Handlers run through the application dispatcher, so they execute on the UI
                // thread even if this is reached from elsewhere.
                Application.Current.Dispatcher.Invoke(new System.Action(() => CallbackUpdateStatistics.Invoke(oper)));
            }
        }

        //-----------------------------------------------------------
        public void RefreshCycleStart()
        {
            // A second Start while running does nothing. A fresh Start always begins at the first
            // operation in state 0.
            if (_timerRefreshCycle == null)
            {
                // One worker serves the whole cycle. Its Oper is overwritten before each run, so
                // RefreshNets here is only an initial value.
                _windowRefreshCycle = new WindowWriteReadBase(DeviceBaseOperation.RefreshNets, null);
                _windowRefreshCycle.IsOneTryOnRefresh = true;
                _windowRefreshCycle.IsNotDisconnectModemOnFinish = true;
                _elementRefreshCycle = 0;
                _stateRefreshCycle = 0;
                _timerRefreshCycle = new DispatcherTimer();
                _timerRefreshCycle.Interval = new TimeSpan(0, 0, 0, 0, 100);
                _timerRefreshCycle.Tick += OnTimerRefreshCycle;
                _timerRefreshCycle.Start();
            }
        }

        //-----------------------------------------------------------
        public void RefreshCycleStop()
        {
            if (_timerRefreshCycle != null)
            {
                _timerRefreshCycle.Stop();
                _timerRefreshCycle.Tick -= OnTimerRefreshCycle;
                // _model and the operation list are kept, so restarting with the same ModelBkIo
                // reuses the list from element 0.
                _windowRefreshCycle.StopThread();
                _windowRefreshCycle = null;
                _timerRefreshCycle = null;
            }
        }

        //-----------------------------------------------------------
        private void OnTimerRefreshCycle(object sender, EventArgs e)
        {
            // The model switch waits until the running operation has finished, so its result is
            // not reported against a rebuilt list.
            if (_stateRefreshCycle != 1 && ModelBkIo != _model)
            {
                _model = ModelBkIo;
                _bkgndIoElementList.Clear();
                if (_model != null)
                {
                    // Only these three types get operations; any other type leaves the list empty.
                    // Each gets ten base operations. DT_02 adds Bluetooth, and DT_02 and DT_03 add
                    // CAN, CAN-LOG and tamper. DT_01 adds CAN-LOG only when its config block
                    // exists and reports firmware support.
                    if (_model.Typ == MirevelDeviceTyp.Mirag_DT_01 || _model.Typ == MirevelDeviceTyp.Mirag_DT_02 || _model.Typ == MirevelDeviceTyp.Mirag_DT_03)
                    {
                        _bkgndIoElementList.Add(new MirevelBkgndIoElement(DeviceBaseOperation.RefreshNets, "обновление cостояния сетей"));
                        _bkgndIoElementList.Add(new MirevelBkgndIoElement(DeviceBaseOperation.RefreshBalance, "обновление баланса SIM"));
                        _bkgndIoElementList.Add(new MirevelBkgndIoElement(DeviceBaseOperation.RefreshStiSrv, "обновление соединения с сервером"));
                        _bkgndIoElementList.Add(new MirevelBkgndIoElement(DeviceBaseOperation.RefreshNavi, "обновление GPS/ГЛОНАСС"));
                        _bkgndIoElementList.Add(new MirevelBkgndIoElement(DeviceBaseOperation.RefreshRcd, "обновление состояния охраны"));
                        _bkgndIoElementList.Add(new MirevelBkgndIoElement(DeviceBaseOperation.RefreshPower, "обновление источников питания"));
                        _bkgndIoElementList.Add(new MirevelBkgndIoElement(DeviceBaseOperation.RefreshExDs18, "обновление термодатчиков"));
                        _bkgndIoElementList.Add(new MirevelBkgndIoElement(DeviceBaseOperation.RefreshIns, "обновление входов"));
                        _bkgndIoElementList.Add(new MirevelBkgndIoElement(DeviceBaseOperation.RefreshOuts, "обновление выходов"));
                        _bkgndIoElementList.Add(new MirevelBkgndIoElement(DeviceBaseOperation.RefreshLls, "обновление датчиков уровня топлива (LLS)"));
                        if (_model.Typ == MirevelDeviceTyp.Mirag_DT_02)
                        {
                            _bkgndIoElementList.Add(new MirevelBkgndIoElement(DeviceBaseOperation.RefreshBluetooth, "обновление Bluetooth"));
                        }
                        if (_model.Typ == MirevelDeviceTyp.Mirag_DT_02 || _model.Typ == MirevelDeviceTyp.Mirag_DT_03)
                        {
                            _bkgndIoElementList.Add(new MirevelBkgndIoElement(DeviceBaseOperation.RefreshCan, "обновление CAN - шины"));
                            _bkgndIoElementList.Add(new MirevelBkgndIoElement(DeviceBaseOperation.RefreshCanlog, "обновление CAN-LOG"));
                            _bkgndIoElementList.Add(new MirevelBkgndIoElement(DeviceBaseOperation.RefreshTamper, "обновление тампера"));
                        }
                        if (_model.Typ == MirevelDeviceTyp.Mirag_DT_01 && _model.Config.BlockCanlog != null && _model.Config.BlockCanlog.IsSupportedByFirmware == true)
                        {
                            _bkgndIoElementList.Add(new MirevelBkgndIoElement(DeviceBaseOperation.RefreshCanlog, "обновление CAN-LOG"));
                        }
                    }
                }
                // A new list always starts at its first entry, and any pause left from the old
                // model is cancelled.
                _elementRefreshCycle = 0;
                _stateRefreshCycle = 0;
            }
            if (_bkgndIoElementList.Count > 0)
            {
                switch (_stateRefreshCycle)
                {
                    case 0:
                        // Operations go to DeviceSti when the model has one, otherwise to the
                        // model itself.
                        _windowRefreshCycle.Model = (_model.DeviceSti != null ? _model.DeviceSti : _model);
                        if (_model.Typ == MirevelDeviceTyp.Stemax_RZE_Livi)
                        {
                            _windowRefreshCycle.Rs485Adr = 0;
                        }
                        else
                        {
                            _windowRefreshCycle.Rs485Adr = _model.Addr;
                        }
                        // With no target model the state stays 0, and the start is tried again on
                        // the next tick.
                        if (_windowRefreshCycle.Model != null)
                        {
                            _windowRefreshCycle.Oper = _bkgndIoElementList[_elementRefreshCycle].Oper;
                            _windowRefreshCycle.StartThread();
                            _stateRefreshCycle = 1;
                        }
                        break;

                    case 1:
                        // The worker finishing is detected by its ThreadBase becoming null.
                        if (_windowRefreshCycle.ThreadBase == null)
                        {
                            // On success the text reads like "12:00:05 OK (label)". On failure it
                            // reads "time status; result (label)", and the "; result" part is
                            // dropped when Result is empty.
                            UpdateInfo = Time.NowToStr(TimeStampFormat.Time);
                            if (_windowRefreshCycle.AllComplete)
                            {
                                UpdateInfo += " OK (" + _bkgndIoElementList[_elementRefreshCycle].StrOper + ")";
                                _stateRefreshCycle = 0;
                            }
                            else
                            {
                                UpdateInfo += " " + _windowRefreshCycle.Status;
                                if (_windowRefreshCycle.Result.Length > 0)
                                {
                                    UpdateInfo += "; " + _windowRefreshCycle.Result;
                                }
                                UpdateInfo += " (" + _bkgndIoElementList[_elementRefreshCycle].StrOper + ")";
                                // A failure starts the pause. Each tick then moves the state from
                                // 2 up to 31, where it resets to 0. That is 29 ticks, about 2.9 s
                                // at 100 ms, before the next operation starts.
                                _stateRefreshCycle = 2;
                            }
                            // The event fires on both success and failure, before the index moves
                            // on. The failed operation is therefore not retried next; the cycle
                            // goes on to the next entry.
                            RaiseEventCallbackUpdateStatistics(_bkgndIoElementList[_elementRefreshCycle].Oper);
                            _elementRefreshCycle++;
                            // The index wraps round. For example, a DT_01 without CAN-LOG has 10
                            // entries, so the index runs 0 to 9 and then goes back to 0.
                            if (_elementRefreshCycle >= _bkgndIoElementList.Count)
                            {
                                _elementRefreshCycle = 0;
                            }
                        }
                        break;

                    default:
                        _stateRefreshCycle++;
                        if (_stateRefreshCycle > 30)
                        {
                            _stateRefreshCycle = 0;
                        }
                        break;
                }
            }
        }
    }

    //***************************************************************
    public class MirevelBkgndIoElement
    {
        /// <summary>
        /// Pairs an operation with the label that is appended to UpdateInfo when that operation
        /// finishes.
        /// </summary>
        public DeviceBaseOperation Oper { get; set; }
        public string StrOper { get; set; }

        public MirevelBkgndIoElement(DeviceBaseOperation oper, string strOper)
        {
            this.Oper = oper;
            this.StrOper = strOper;
        }
    }
}
