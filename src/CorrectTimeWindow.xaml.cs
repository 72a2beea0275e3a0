/*
 * A one-second DispatcherTimer refreshes the displayed clock from construction until the window
 * closes. On Write, one snapshot of local time is split into its six fields. Each field is
 * assigned to the matching parameter, found by tag, and the collected list goes to the poll queue
 * in a single call.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace DradaRel
{
    /// <summary>
    /// Shows the PC clock and writes it to the controller's YEAR, MONTH, DAY, HOUR, MINUTE and
    /// SECOND parameters as one batch.
    /// </summary>
    public partial class CorrectTimeWindow : Window
    {
        private bool isRunning = false;
        /// <summary>
        /// DispatcherTimer ticks on the UI thread, so timer_Tick can set TimeTextBlock directly.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();

        public CorrectTimeWindow()
        {
            InitializeComponent();
            // This fills the text at once, because the first tick only comes a second later.
            showTime();
            timer.Interval = new TimeSpan(0, 0, 1);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
        }

        /// <summary>
        /// Set by the caller before ShowDialog; Write is enabled only while the connection runs.
        /// </summary>
        public bool IsRunning
        {
            get
            {
                return isRunning;
            }
            set
            {
                isRunning = value;
                WriteButton.IsEnabled = value;
            }
        }

        private void showTime()
        {
            TimeTextBlock.Text = DateTime.Now.ToString();
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            showTime();
        }

        private void WindowClosed_Handler(object sender, EventArgs e)
        {
            // A running DispatcherTimer keeps raising Tick after the window closes, so it is
            // stopped here.
            timer.Stop();
        }

        private void setTimeParam(List<CXParam> allParams, List<CXParam> paramsList, string tag, int value)
        {
            // Parameters are looked up by tag. A tag missing from the base is skipped, so the
            // batch can hold fewer than six entries, or none.
            CXParam p = allParams.Find(x => x.Tag == tag);
            if (p == null)
                return;
            // The value is stored as decimal text, so March gives "3".
            p.WriteValue = value.ToString();
            paramsList.Add(p);
        }

        private void WriteButtonClick_Handler(object sender, RoutedEventArgs e)
        {
            // The time is read once so all six fields come from one instant; separate Now calls at
            // 23:59:59.999 could mix two days.
            DateTime now = DateTime.Now;
            List<CXParam> allParams = CXparams.AllParams;
            List<CXParam> paramsList = new List<CXParam>();

            // IsGroupWrite keeps WriteValue from queueing each parameter on its own.
            CGlobal.CurrState.IsGroupWrite = true;
            try
            {
                setTimeParam(allParams, paramsList, "YEAR", now.Year);
                setTimeParam(allParams, paramsList, "MONTH", now.Month);
                setTimeParam(allParams, paramsList, "DAY", now.Day);
                setTimeParam(allParams, paramsList, "HOUR", now.Hour);
                setTimeParam(allParams, paramsList, "MINUTE", now.Minute);
                setTimeParam(allParams, paramsList, "SECOND", now.Second);
                CGlobal.PollQueue.GenerateWriteCmdList(paramsList);
            }
            finally
            {
                // The finally clears the flag even if building the list throws, so later single
                // edits queue again.
                CGlobal.CurrState.IsGroupWrite = false;
            }
            // The window closes once the list has been handed to the poll queue.
            Close();
        }
    }
}
