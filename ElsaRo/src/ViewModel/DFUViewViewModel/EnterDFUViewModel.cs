/*
 * Runs a timed guide for entering DFU mode. It switches the main window to the guide screen, then
 * shows each step's localized text with a countdown driven by a one-second DispatcherTimer. When
 * the last step runs out, the timer stops and a retry text replaces the step text. The timer ticks
 * on the dispatcher of the thread that created it, so StartEnterDFU belongs on the UI thread.
 */
using System;
using System.Windows.Threading;
using ElsaRo.Common;
using ElsaRo.Utilities;
using ElsaRo.ViewModel.ContentViewsViewModel;

namespace ElsaRo.ViewModel.DFUViewViewModel
{
    /// <summary>
    /// Guides the user into DFU mode with timed steps; the device view takes over when a DFU
    /// device connects.
    /// </summary>
    public class EnterDFUViewModel : ViewModelBase
    {
        /// <summary>
        /// StepKeys and StepSeconds are parallel: StepSeconds[i] is the length of step i, so both
        /// arrays must keep the same length.
        /// </summary>
        private static readonly string[] StepKeys = { "DFU_Step_HoldBoth", "DFU_Step_HoldHome" };
        private static readonly int[] StepSeconds = { 10, 10 };

        private DeviceViewViewModel deviceViewModel;
        private DispatcherTimer timer;
        private int step;
        private int _seconds;
        private string _stepText;

        public EnterDFUViewModel(DeviceViewViewModel owner)
        {
            deviceViewModel = owner;
        }

        public int Seconds
        {
            get { return _seconds; }
            set { _seconds = value; this.OnPropertyChanged("Seconds"); }
        }

        public string StepText
        {
            get { return _stepText; }
            set { _stepText = value; this.OnPropertyChanged("StepText"); }
        }

        public void StartEnterDFU()
        {
            MainWindowViewModel main = MainWindowManager.getInstence().MainWindowVM;
            if (main != null)
            {
                main.CurrView = ViewTypeEnum.DFUGuideView;
            }
            // A restart goes back to the first step, even in the middle of a run.
            step = 0;
            ShowStep();
            // The timer is created once and reused, so a restart does not add a second Tick
            // handler.
            if (timer == null)
            {
                timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
                timer.Tick += Timer_Tick;
            }
            timer.Start();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // With the shown values, step 0 counts down 10 seconds and then step 1 counts down 10
            // more. After 20 ticks, step becomes 2, which equals StepKeys.Length, so the timer
            // stops and the retry text is shown.
            Seconds--;
            if (Seconds > 0)
            {
                return;
            }
            step++;
            if (step < StepKeys.Length)
            {
                ShowStep();
            }
            else
            {
                timer.Stop();
                StepText = LanguageResManager.GetResourceValue("DFU_Step_Retry");
            }
        }

        private void ShowStep()
        {
            StepText = LanguageResManager.GetResourceValue(StepKeys[step]);
            Seconds = StepSeconds[step];
        }
    }
}
