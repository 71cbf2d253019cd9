/*
 * Runs a modal dialog that waits for a key to be presented to a reader and returns its bytes in
 * TmKey. Loading the window starts a named worker running ExecuteThread. The worker sends status
 * strings through the Callback event into labelStatus. When it finishes, OnThreadFinished closes
 * the window with AllComplete set if a key was read. The worker polls under the model lock,
 * connects when needed and reads either a service block or a diagnostic touch block. It stops on a
 * key, on 30 seconds, on reaching the attempt limit or on interruption, then releases the
 * connection and locks. Closing the window detaches Finished and stops any worker still running.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;

namespace SharpLib
{
    public partial class WindowSearchTm : Window
    {
        private ModuleThreadBase _thread;
        private MirevelDeviceModel _model;
        private MirevelDeviceConnect _device;
        /// <summary>
        /// Set only when a worker produced a key; Escape clears it before closing.
        /// </summary>
        private bool _allComplete;

        /// <summary>
        /// Stays null when no key was read; filled by the worker thread.
        /// </summary>
        public byte[] TmKey { get; set; }
        public string TmErr { get; set; }

        public bool AllComplete
        {
            get { return _allComplete; }
        }

        public WindowSearchTm(MirevelDeviceModel model)
        {
            _thread = null;
            _allComplete = false;
            TmKey = null;
            TmErr = "";

            _model = model;
            _device = null;

            InitializeComponent();
            this.Owner = Program.CurrentWindow;
            this.ShowInTaskbar = false;
            DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            StartThread();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            StopThread();
        }

        private void StartThread()
        {
            // Prevents a second worker while one is running.
            if (_thread == null)
            {
                _thread = new ModuleThreadBase("SearchTm", new ThreadStart(ExecuteThread));
                _thread.Finished += OnThreadFinished;
                _thread.Callback += OnThreadCallback;
                _thread.StartThread();
                progressBarSearch.IsIndeterminate = true;
                labelResult.Content = "Поднесите ключ к считывателю";
            }
        }

        private void StopThread()
        {
            if (_thread != null)
            {
                // Detached before stopping so OnThreadFinished is not run for a worker the window
                // has already abandoned.
                _thread.Finished -= OnThreadFinished;
                _thread.StopThread();
                _thread = null;
                progressBarSearch.IsIndeterminate = false;
                labelResult.Content = "Ключ не прочитан";
            }
        }

        private void OnThreadCallback(object sender, object data)
        {
            // Data that is not a string is ignored, and an empty string clears the status label.
            string text = data as string;
            if (text != null)
            {
                labelStatus.Content = text;
            }
        }

        private void OnThreadFinished(object sender, object data)
        {
            // Nulling the thread first makes the StopThread called from Window_Closing do nothing
            // after Close below.
            _thread = null;
            progressBarSearch.IsIndeterminate = false;
            if (TmKey != null)
            {
                _allComplete = true;
                Close();
            }
            else
            {
                // On failure the window stays open and no new worker is started.
                labelResult.Content = "Ключ не прочитан";
            }
        }

        private void ExecuteThread()
        {
            // Results are reset on the worker thread before polling begins.
            _allComplete = false;
            TmErr = "";
            TmKey = null;

            MirevelDeviceModel firstModel = null;

            // When DeviceSti is present, it supplies the lock and the connection, while the
            // service read below still addresses _model.Addr.
            if (_model.DeviceSti != null)
            {
                firstModel = _model.DeviceSti;
            }
            else
            {
                firstModel = _model;
            }

            if (!firstModel.ModelLockTry())
            {
                _thread.RaiseCallbackAsync("Идет обмен данными, канал связи с устройством занят");
                // Returning here skips ModelUnlock, which matches the lock that was not taken.
                return;
            }

            bool nextRead = true;
            DateTime startSearch = DateTime.Now;
            int startDeathCounter = 0;

            // Each pass first waits 300 ms on the thread event. The loop ends when that wait
            // returns Break, or when DeviceIOAttempts is not -1 and failures reach it. With 3, the
            // third failed connect or read ends the loop, and -1 means no limit.
            while (_thread.WaitEvent(300) != ThreadWaitResult.Break && !((Program.Config.DeviceIOAttempts != -1) && (startDeathCounter >= Program.Config.DeviceIOAttempts)))
            {
                // Checked after the wait, so the real elapsed time can exceed 30 s by up to one
                // wait.
                if ((DateTime.Now - startSearch).TotalMilliseconds > 30000)
                {
                    _thread.RaiseCallbackAsync("Истекло время 30 с.");
                    break;
                }

                // The previous connection is passed back on each pass and the result replaces it.
                _device = firstModel.GetDeviceConnect(_device);
                if (_device == null)
                {
                    TmErr = firstModel.GetDeviceConnectNullReason();
                    _thread.RaiseCallbackAsync(firstModel.GetDeviceConnectNullReason());
                    startDeathCounter++;
                    continue;
                }

                if (!_device.IsConnected)
                {
                    _device.Connect(firstModel.Typ, firstModel.Serial, _thread.EventInterruptThread);
                }

                if (!_device.IsConnected)
                {
                    TmErr = _device.LastError.Message;
                    _thread.RaiseCallbackAsync(_device.LastError.Message);
                    startDeathCounter++;
                    continue;
                }

                _thread.RaiseCallbackAsync("");

                if (_model.DeviceSti != null)
                {
                    MirevelServiceBlockGetTm2 block = new MirevelServiceBlockGetTm2();
                    MirevelServiceBlockBase iblock = block;
                    if (_device.ReadService(_model.Addr, ref iblock, 15000))
                    {
                        TmErr = "";
                        // A key whose first eight bytes are all 255 is treated as no key present,
                        // so polling continues without counting a failure.
                        if ((block.Key.Buffer[0] == 255) && (block.Key.Buffer[1] == 255) && (block.Key.Buffer[2] == 255) && (block.Key.Buffer[3] == 255) && 
                            (block.Key.Buffer[4] == 255) && (block.Key.Buffer[5] == 255) && (block.Key.Buffer[6] == 255) && (block.Key.Buffer[7] == 255))
                        {
                            continue;
                        }
                        TmKey = Mem.Clone(block.Key.Buffer);
                        break;
                    }
                    else
                    {
                        TmErr = _device.LastError.Message;
                        _thread.RaiseCallbackAsync(_device.LastError.Message);
                        _device.DisconnectIfNotResponding();
                        startDeathCounter++;
                        continue;
                    }
                }
                else
                {
                    MirevelDiagBlockBase block = firstModel.Diag.BlockTouch;
                    if (_device.ReadDiag(0, ref block, -1))
                    {
                        // When the block reports no new key, nothing is taken; both branches below
                        // continue, only clearing nextRead.
                        if (firstModel.Diag.BlockTouch.IsNewKey == 0)
                        {
                            nextRead = false;
                            if (firstModel.Diag.BlockTouch.Key.Buffer[0] != 0)
                            {
                                continue;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // A new-key flag seen on the first successful read is skipped. For
                            // example, the flag on read one is ignored and a flag on read two is
                            // taken.
                            if (nextRead)
                            {
                                nextRead = false;
                                continue;
                            }
                            else
                            {
                                TmErr = "";
                                TmKey = Mem.Clone(firstModel.Diag.BlockTouch.Key.Buffer);
                                break;
                            }
                        }
                    }
                    else
                    {
                        TmErr = _device.LastError.Message;
                        _thread.RaiseCallbackAsync(_device.LastError.Message);
                        _device.DisconnectIfNotResponding();
                        startDeathCounter++;
                        continue;
                    }
                }
            }

            if (_device != null)
            {
                // Pcn connections are left open; any other type still connected is disconnected.
                if (_device.ConnectTyp != DeviceConnectTyp.Pcn && _device.IsConnected)
                {
                    _device.Disconnect(false);
                }
                // Releases the connection's monitor if it is still held, clearing the flag first.
                if (_device.IsLocked)
                {
                    _device.IsLocked = false;
                    System.Threading.Monitor.Exit(_device.Lock);
                }
            }
            firstModel.ModelUnlock();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                _allComplete = false;
                Close();
            }
        }
    }
}
