/*
 * Runs a countdown popup whose task reports how it closed. SetTime sets the remaining time and
 * attaches the tick handler, and the first OnAppearing starts the timer. Each tick takes one
 * second off and redraws the label; at zero the timer stops and the popup takes the yes path.
 * OnYes, OnNo and OnClose all complete one TaskCompletionSource, and their IsCompleted checks stop
 * it being set twice.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using welmeVo.Utils;

namespace welmeVo.Pages.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VoiceRecordPopup : AlertPopupBase
    {

        /// <summary>
        /// Callers await this for the outcome: true from OnYes or the countdown reaching zero,
        /// false from OnNo or any other close.
        /// </summary>
        public Task<bool> PopupClosedTask => taskCompletionSource.Task;
        TimeSpan timeLeftValue;
        /// <summary>
        /// Raises PropertyChanged only on a real change, because the popup is its own
        /// BindingContext.
        /// </summary>
        TimeSpan timeLeft
        {
            set
            {
                if (TimeSpan.Equals(timeLeftValue, value))
                {
                    return;
                }

                timeLeftValue = value;
                OnPropertyChanged(nameof(timeLeft));
            }
            get
            {
                return timeLeftValue;
            }
        }

        TaskCompletionSource<bool> taskCompletionSource = new TaskCompletionSource<bool>();
        readonly MyTimer timer = new MyTimer();
        /// <summary>
        /// Keeps later appearances from starting the timer again.
        /// </summary>
        bool isDisplayed = false;
        public VoiceRecordPopup() : base()
        {
            BindingContext = this;
            InitializeComponent();
        }
       
        #region overridden event
        protected override void OnAppearing()
        {
            if (!isDisplayed)
            {
                isDisplayed = true;
                timer.Start();
            }
            
        }
        #endregion
        public void SetTime(TimeSpan maxTime)
        {
            timeLeft = maxTime;
            // A zero maximum falls back to 30 seconds, so SetTime(TimeSpan.Zero) shows 00:30.
            if(timeLeft == TimeSpan.Zero)
            {
                timeLeft = TimeSpan.FromSeconds(30);
            }
            timer.IntervalMilSecond = 1000;
            timer.Tick += Timer_Tick;
            DisplayTime();
        }

       

        private void Timer_Tick(object sender, EventArgs e)
        {
            timeLeft -= TimeSpan.FromSeconds(1);
            DisplayTime();
            // With a 3 second maximum the label shows 00:02, 00:01, then 00:00, and the popup
            // closes with true.
            if (timeLeft == TimeSpan.Zero)
            {
                if (timer.IsStarted)
                {
                    timer.Stop();
                }
                OnYes(this, EventArgs.Empty);
            }
        }

        #region Public
        protected void OnYes(object sender, EventArgs e)
        {
            // Without this return, a second SetResult on the same source would throw.
            if (PopupClosedTask.IsCompleted)
            {
                return;
            }
            taskCompletionSource.SetResult(true);
            OnClose(sender, e);
            

        }

        protected void OnNo(object sender, EventArgs e)
        {
            if (PopupClosedTask.IsCompleted)
            {
                return;
            }

            taskCompletionSource.SetResult(false);
            OnClose(sender, e);
         

        }

        protected override void OnClose(object sender, EventArgs e)
        {

            if (timer.IsStarted)
            {
                timer.Stop();
            }
            // Closing without OnYes or OnNo still resolves the task, as false.
            if (!PopupClosedTask.IsCompleted)
            {
                taskCompletionSource.SetResult(false);
            }
               

            base.OnClose(sender, e);
        }

        public void Close()
        {
            OnClose(this, EventArgs.Empty);
        }

        #endregion

        private void DisplayTime()
        {
            // The colon is escaped for the custom format, so 90 seconds shows 01:30.
            lblTime.Text = "Time Left: " + timeLeft.ToString(@"mm\:ss");
        }
    }
}
