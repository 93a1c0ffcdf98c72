/*
 * Shows an alert popup whose PopupClosedTask lets callers await its dismissal; the No handler and
 * closing both complete it with false.
 */
using System;
using System.Threading.Tasks;

using welmeVo.Resources;

using Rg.Plugins.Popup.Contracts;

namespace welmeVo.Pages.Views.Popups
{
    /// <summary>
    /// Popup telling the user that an answer is required
    /// </summary>
    public partial class ErrorPopup : AlertPopupBase
    {
        private TaskCompletionSource<bool> taskCompletionSource;
        public Task<bool> PopupClosedTask => taskCompletionSource.Task;

        public ErrorPopup()
        {
            this.BindingContext = this;

            this.InitializeComponent();
            this.taskCompletionSource = new TaskCompletionSource<bool>();
        }

        /// <summary>
        /// Sets false first, so OnClose finds the task already completed and skips its own
        /// SetResult.
        /// </summary>
        protected void OnNo(object sender, EventArgs e) { this.taskCompletionSource.TrySetResult(false); this.OnClose(sender, e); }

        protected override void OnClose(object sender, EventArgs e)
        {
            // This check keeps SetResult from throwing when OnNo has already completed the task.
            if (!this.PopupClosedTask.IsCompleted)
            {
                this.taskCompletionSource.SetResult(false);
            }

            base.OnClose(sender, e);
        }
    }
}
