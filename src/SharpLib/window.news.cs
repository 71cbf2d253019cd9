/*
 * Shows the news items for one device type in a dialog and fetches fresh news from the configured
 * news address on a background thread. Window_Loaded sets RenewPeriodMs to zero, so a Refresh
 * click runs one fetch and then stops. A nonzero period instead makes ExecuteThread poll on a
 * timer. OnThreadFinished reads the shared _threadError and RenewPeriodMs to decide whether to
 * redraw the items or show the error. UpdateUI draws the item at the manager's current ItemIndex,
 * and the Previous and Next handlers move that index within 0..Count-1. All links clicked in the
 * embedded browser are kept out of it, and only http, https and mailto links are handed to the
 * system.
 */
using System;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace SharpLib
{
    public partial class WindowNews : Window
    {
        #region Public members

        private static string NPP_MIREVEL_UPDATES { get { return Program.Config.NewsUrl; } }

        /// <summary>
        /// Starting period: the first fetch in periodic mode happens 60 s (60000 ms) after the
        /// thread starts.
        /// </summary>
        public const double RENEW_PERIOD_START = 60000;
        /// <summary>
        /// 1000 * 60 * 60 * 24 = 86,400,000 ms. ExecuteThread switches to this period after the
        /// first periodic fetch.
        /// </summary>
        public const double RENEW_PERIOD_REGULAR = 1000 * 60 * 60 * 24; // One day

        /// <summary>
        /// Zero means one-shot mode: ExecuteThread fetches once, records any error and exits. Any
        /// other value means periodic polling with no error reporting.
        /// </summary>
        public double RenewPeriodMs { get; set; }

        // Constructor
		public WindowNews(MirevelNewsManager manager, MirevelDeviceTyp typ)
        {
            _manager = manager;
            _typ = typ;

			// Initialize window UI
			this.InitializeComponent();

			// Ownership
			this.Owner = Program.CurrentWindow;

            // Windows properties
            this.ShowInTaskbar = false;

            // Thread vars
            _thread = null;
            _threadError = "";
            RenewPeriodMs = RENEW_PERIOD_START;

            // Collect UI resources
            PART_buttonPrevious.Content = new Image() { Source = GuiImages.IconPrevious.Source };
            PART_buttonNext.Content = new Image() { Source = GuiImages.IconNext.Source };
            PART_buttonRefresh.Content = new Image() { Source = GuiImages.IconRefresh.Source };

            // Read preferences window
            Program.Config.PrefNews.Load(this);
        }
        #endregion

        #region Private members

        /// <summary>
        /// Shows the news on window load.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Zero is set before any Refresh, so manual refreshes run in one-shot mode and report
            // their errors.
            this.RenewPeriodMs = 0;
            _manager.InitIndex(_typ);
            this.UpdateUI();
        }

        /// <summary>
        /// Saving preferences window on closing event; "Больше не показывать" turns news off.
        /// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
            Program.Config.PrefNews.Save(this);
            // IsChecked is a nullable bool, so an indeterminate checkbox counts as unchecked here.
            if (PART_checkBoxNoShow.IsChecked == true)
            {
                Program.Config.NewsEnable = PrefWindowConfig.NO;
                Program.SaveConfig();
            }
		}

        /// <summary>
        /// Update window UI.
        /// </summary>
        private void UpdateUI()
        {
            MirevelDeviceNews news = _manager.Search(_typ);
            if (news != null && news.Items.Count > 0)
            {
                // Relies on ItemIndex lying within 0..Count-1, a range the Previous and Next
                // handlers keep.
                MirevelDeviceNewsItem newsItem = news.Items[news.ItemIndex];

                // Example: ItemIndex 0 of 3 items gives the title suffix "(1 из 3)", with Previous
                // disabled and Next enabled.
                this.Title = "Новости для " + MirevelDevices.GetDesc(_typ) + " (" + (news.ItemIndex + 1).ToString() + " из " + news.Items.Count.ToString() + ")";
                PART_buttonPrevious.IsEnabled = news.ItemIndex > 0;
                PART_buttonNext.IsEnabled = news.ItemIndex + 1 < news.Items.Count;

                PART_textBoxDate.Text = newsItem.Date;
                PART_labelDate.Visibility = System.Windows.Visibility.Visible;
                PART_textBoxDate.Visibility = System.Windows.Visibility.Visible;
                
                DisplayHtmlText(newsItem.Html);

                // Every item is marked seen as soon as any one of them is displayed, not only the
                // current one.
                foreach (MirevelDeviceNewsItem item in news.Items)
                    item.HaveSeen = true;
            }
            else
            {
                this.Title = "Новости для " + MirevelDevices.GetDesc(_typ);
                PART_buttonPrevious.IsEnabled = false;
                PART_buttonNext.IsEnabled = false;

                PART_textBoxDate.Text = "";
                PART_labelDate.Visibility = System.Windows.Visibility.Hidden;
                PART_textBoxDate.Visibility = System.Windows.Visibility.Hidden;

                DisplayHtmlText("Нет доступных новостей");
            }
        }

        /// <summary>
        /// For use WebBrowser to render hyperlinks in external window.
        /// </summary>
        private void PART_webNews_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // A navigation with no Uri, such as the string content loaded by DisplayHtmlText, is
            // let through so the page can render.
            if (e.Uri == null)
                return;

            if (IsExternalLink(e.Uri))
            {
                try
                {
                    // If the shell cannot open the address, the method returns before setting
                    // Cancel, so the navigation is not cancelled.
                    Process.Start(e.Uri.AbsoluteUri);
                }
                catch (Exception)
                {
                    return;
                }
            }

            // Reached for relative or non-web links and after a successful hand-off to the system,
            // so the embedded page never leaves the news text.
            e.Cancel = true;
        }

        /// <summary>
        /// Checks that the hyperlink is a web or mail address to be opened by the system.
        /// </summary>
        private static bool IsExternalLink(Uri uri)
        {
            if (!uri.IsAbsoluteUri)
                return false;

            return uri.Scheme == Uri.UriSchemeHttp
                || uri.Scheme == Uri.UriSchemeHttps
                || uri.Scheme == Uri.UriSchemeMailto;
        }

        /// <summary>
        /// Display HTML text on UI.
        /// </summary>
        private void DisplayHtmlText(String htmlText)
        {
            // The item HTML is inserted unchanged into one paragraph. The UTF-8 meta tag lets
            // non-ASCII text display correctly.
            PART_webNews.NavigateToString("<html><head><title>HTML Document</title><meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\"/></head><body><p style=\"font: 10pt/11pt Segoe UI, Georgia, serif; color: #000000;\">" + htmlText + "</p></body></html>");
            // Removing the handler before adding it keeps exactly one subscription, however often
            // this method is called.
            PART_webNews.Navigating -= new NavigatingCancelEventHandler(PART_webNews_Navigating);
            PART_webNews.Navigating += new NavigatingCancelEventHandler(PART_webNews_Navigating);
        }

        #endregion

        #region Event handlers
        /// <summary>
        /// Процедура события перехода к предыдущей новости в списке.
        /// </summary>
        private void PART_buttonPrevious_Click(object sender, RoutedEventArgs e)
        {
            MirevelDeviceNews news = _manager.Search(_typ);
            if (news != null && news.Items.Count > 0 && news.ItemIndex > 0)
            {
                news.ItemIndex--;
                this.UpdateUI();
            }
        }

        /// <summary>
        /// Процедура события перехода к следующей новости в списке.
        /// </summary>
        private void PART_buttonNext_Click(object sender, RoutedEventArgs e)
        {
            MirevelDeviceNews news = _manager.Search(_typ);
            if (news != null && news.Items.Count > 0 && (news.ItemIndex + 1) < news.Items.Count)
            {
                news.ItemIndex++;
                this.UpdateUI();
            }
        }

        /// <summary>
        /// Процедура события перехода для повторного запроса новостей с сайта.
        /// </summary>
        private void PART_buttonRefresh_Click(object sender, RoutedEventArgs e)
        {
            // The placeholder text stays visible until OnThreadFinished replaces it with the items
            // or an error.
            this.DisplayHtmlText("Выполняется синхронизация...");
            this.StartThread();
        }

        private void buttonOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Процедура события перехода на сайт с новостями.
        /// </summary>
        private void PART_buttonViewAll_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(NPP_MIREVEL_UPDATES);
        }
        #endregion

        #region Manage thread
        /// <summary>
        /// Does nothing while a thread exists, so repeated Refresh clicks during a fetch do not
        /// start a second fetch.
        /// </summary>
        public void StartThread()
        {
            if (_thread == null)
            {
                _thread = new ModuleThreadBase("NewsThread", ExecuteThread);
                _thread.Finished += OnThreadFinished;
                _thread.StartThread();
            }
        }

        /// <summary>
        /// The Finished handler is removed first so that stopping the thread does not trigger a UI
        /// update through OnThreadFinished.
        /// </summary>
        public void StopThread()
        {
            if (_thread != null)
            {
                _thread.Finished -= OnThreadFinished;
                _thread.StopThread();
                _thread = null;
            }
        }

        private void OnThreadFinished(object sender, object data)
        {
            // Clearing the reference lets the next StartThread create a new thread.
            _thread = null;

            // In periodic mode nothing is redrawn here. Only a one-shot fetch refreshes the view.
            if (RenewPeriodMs == 0)
            {
                if (_threadError == "")
                {
                    // The index is reset because Convert may have replaced the item list that the
                    // old index pointed into.
                    _manager.InitIndex(_typ);
                    this.UpdateUI();
                }
                else
                    this.DisplayHtmlText("Ошибка: " + _threadError);
            }
        }

        private void ExecuteThread()
        {
            // Cleared at each start so that an error from an earlier run is not shown after a
            // successful fetch.
            _threadError = "";

            DateTime renewTime = DateTime.Now; // Gets the current system time

            while (true)
            {
                // The 100 ms sleep keeps the loop from spinning and bounds how long a stop request
                // waits to take effect.
                Thread.Sleep(100);

                if (_thread.IsRun == false)
                    break;

                // With a period of 0 this test never continues, so a one-shot fetch begins after
                // the first 100 ms sleep.
                if ((DateTime.Now - renewTime).TotalMilliseconds < RenewPeriodMs)
                    continue;
                // The timer restarts before the request, so a failed fetch in periodic mode is
                // retried one full period later.
                renewTime = DateTime.Now;

                // After initial synchronization is performed in periodicity once a day
                if (RenewPeriodMs != 0)
                    RenewPeriodMs = RENEW_PERIOD_REGULAR;

                StreamReader sr = null;
                HttpWebResponse webResponse = null;

                // Создаем запрос
                try
                {
                    HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(NPP_MIREVEL_UPDATES);
                    httpWebRequest.Method = "GET";
                    webResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                    sr = new StreamReader(webResponse.GetResponseStream());
                }
                catch (Exception e)
                {
                    // In one-shot mode the message is kept for OnThreadFinished and the loop ends.
                    // In periodic mode the failure is silently retried.
                    if (RenewPeriodMs == 0)
                    {
                        _threadError = e.Message;
                        break;
                    }
                    continue;
                }

                string resultContent = string.Empty;
                try
                {
                    resultContent = sr.ReadToEnd();
                }
                catch (Exception e)
                {
                    if (RenewPeriodMs == 0)
                    {
                        _threadError = e.Message;
                        break;
                    }
                    continue;
                }

                // An empty body is reported as an error rather than passed to Convert. A false
                // result from Convert signals unparsable data.
                if (resultContent.Length > 0)
                {
                    if (_manager.Convert(resultContent) == false)
                    {
                        if (RenewPeriodMs == 0)
                            _threadError = "Неправильный формат данных";
                    }
                }
                else
                {
                    if (RenewPeriodMs == 0)
                        _threadError = "Данных не достаточно для синхронизации";
                }

                webResponse.Close();

                // One-shot mode always exits after a single attempt, whether that attempt
                // succeeded or not.
                if (RenewPeriodMs == 0)
                    break;
            }
        }
        #endregion

        #region Variables
        /// <summary>
        /// Non-null only while a fetch thread is running. ExecuteThread polls its IsRun flag to
        /// know when to stop.
        /// </summary>
        private ModuleThreadBase _thread;
        /// <summary>
        /// Empty string means success. It is written by the worker thread and read in
        /// OnThreadFinished.
        /// </summary>
        private string _threadError;
        private MirevelDeviceTyp _typ;
        private MirevelNewsManager _manager;
        #endregion
	}
}
