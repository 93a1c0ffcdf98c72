/*
 * Base for alert popups that keeps the title, body view and background colour in controls from the
 * page's markup, so each property reads back what its control holds. Setters return early on an
 * unchanged value, so PropertyChanged fires only on a real change. OnClose removes matching popups
 * from the popup stack on the main thread.
 */
using System;
using System.CodeDom.Compiler;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using Xamarin.Forms;

namespace welmeVo.Pages.Views.Popups
{
    public abstract partial class AlertPopupBase : PopupPage
    {
        public AlertPopupBase()
        {
            // Must run first, since every property reads or writes controls this creates.
            InitializeComponent();
        }

        public string AlertTitle
        {
            set
            {
                if (String.Equals(AlertTitle, value))
                    return;
                lblTitle.Text = value;
                OnPropertyChanged();
            }
            get
            {
                return lblTitle.Text;
            }
        }

        View alertContent;
        public View AlertContent
        {
            set
            {
                // The static Equals copes with a null old or new value.
                if (Equals(alertContent, value))
                    return;
                // The previous content leaves the cell the new one takes.
                if (alertContent != null)
                    contentLayout.Children.Remove(alertContent);
                alertContent = value;
                OnPropertyChanged();
                contentLayout.Children.Add(value, 0, 1);
            }
            get
            {
                return alertContent;
            }
        }

        public Color AlertBackgroundColor
        {
            get
            {
                return frame.BackgroundColor;
            }

            set
            {
                if (AlertBackgroundColor == value)
                {
                    return;
                }

                frame.BackgroundColor = value;
                OnPropertyChanged();
            }
        }

        protected virtual void OnClose(object sender, EventArgs e)
        {
            Device.InvokeOnMainThreadAsync(() =>
            {
                try
                {
                    // GetType gives the concrete subclass, so every open popup of that subclass is
                    // removed, not just this instance.
                    var type = GetType();
                    foreach (var pops in PopupNavigation.Instance.PopupStack)
                    {
                        if (pops.GetType() == type)
                        {
                            PopupNavigation.Instance.RemovePageAsync(pops, true);
                        }
                    }
                }
                catch
                {
                    // Any exception from the removal is only logged.
                    Console.WriteLine("Popup already Closed");
                }
            });
        }
    }
}
