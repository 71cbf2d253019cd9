using System;
using System.Threading;

namespace SharpLib
{
    /// <summary>
    /// Результат ожидания в рабочем потоке
    /// </summary>
    public enum ThreadWaitResult
    {
        Timeout,
        Break
    }

    /// <summary>
    /// Обработчик событий рабочего потока (вызывается в потоке создателя)
    /// </summary>
    public delegate void ModuleThreadDelegate(object sender, object data);

    /// <summary>
    /// Именованный рабочий поток: запуск, прерывание через событие, обратные вызовы в поток,
    /// создавший объект (поток окна), и событие завершения.
    /// </summary>
    public class ModuleThreadBase
    {
        private const int STOP_TIMEOUT_MS = 3000;

        private Thread _thread;
        private ThreadStart _start;
        private string _name;
        private ManualResetEvent _eventInterruptThread;
        private SynchronizationContext _context;

        public event ModuleThreadDelegate Callback;
        public event ModuleThreadDelegate Finished;

        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Событие прерывания: установлено, когда поток просят остановиться
        /// </summary>
        public ManualResetEvent EventInterruptThread
        {
            get { return _eventInterruptThread; }
        }

        /// <summary>
        /// Поток работает, и его не просили остановиться (рабочие циклы окон выходят, когда
        /// IsRun становится false)
        /// </summary>
        public bool IsRun
        {
            get { return _thread != null && _thread.IsAlive && !_eventInterruptThread.WaitOne(0); }
        }

        public bool IsStop
        {
            get { return !IsRun; }
        }

        public ModuleThreadBase(string name, ThreadStart start)
        {
            _name = name;
            _start = start;
            _eventInterruptThread = new ManualResetEvent(false);
            _context = SynchronizationContext.Current;
        }

        public void StartThread()
        {
            if (IsRun)
                return;

            _eventInterruptThread.Reset();
            _context = SynchronizationContext.Current;
            _thread = new Thread(ThreadProc);
            _thread.Name = _name;
            _thread.IsBackground = true;
            _thread.Start();
        }

        /// <summary>
        /// Просит поток остановиться и ждет его; не завершившийся вовремя поток прерывается
        /// </summary>
        public void StopThread()
        {
            Thread thread = _thread;
            if (thread == null)
                return;

            _eventInterruptThread.Set();
            if (thread != Thread.CurrentThread && !thread.Join(STOP_TIMEOUT_MS))
            {
                Program.TraceMod(DebugLevel.Error, _name, "Истек период ожидания завершения потока");
                thread.Abort();
            }
        }

        /// <summary>
        /// Пауза в потоке: Break, если поток просят остановиться
        /// </summary>
        public ThreadWaitResult WaitEvent(int timeoutMs)
        {
            if (_eventInterruptThread.WaitOne(timeoutMs))
                return ThreadWaitResult.Break;
            return ThreadWaitResult.Timeout;
        }

        public void RaiseCallbackAsync(object data)
        {
            Raise(Callback, data);
        }

        private void Raise(ModuleThreadDelegate handler, object data)
        {
            if (handler == null)
                return;
            if (_context != null)
                _context.Post(delegate { handler(this, data); }, null);
            else
                handler(this, data);
        }

        private void ThreadProc()
        {
            try
            {
                _start();
            }
            catch (ThreadAbortException)
            {
                return;
            }
            catch (Exception ex)
            {
                Program.TraceMod(DebugLevel.Error, _name, "Исключение в потоке: " + ex.Message);
            }
            Raise(Finished, null);
        }
    }
}
