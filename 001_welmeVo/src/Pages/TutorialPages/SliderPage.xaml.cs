namespace welmeVo.Pages.TutorialPages
{
    using System.Linq;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;

    /// <summary>
    ///     Class for doing the introduction slide show.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SliderPage : CarouselPage
    {
        /// <summary>
        ///     Identifies the IsPagerVisible bindable property.
        /// </summary>
        public static readonly BindableProperty IsPagerVisibleProperty =
            BindableProperty.Create<SliderPage, bool>(
                p => p.IsPagerVisible,
                true
            );

        /// <summary>
        ///     Identifies the PagerItemColor bindable property.
        /// </summary>
        public static readonly BindableProperty PagerItemColorProperty =
            BindableProperty.Create<SliderPage, Color>(
                p => p.PagerItemColor,
                Color.White
            );

        /// <summary>
        ///     Identifies the PagerMinimumWidth bindable property.
        /// </summary>
        public static readonly BindableProperty PagerMinimumWidthProperty =
            BindableProperty.Create<SliderPage, double>(
                p => p.PagerMinimumWidth,
                0d
            );

        /// <summary>
        ///     Identifies the PagerPadding bindable property.
        /// </summary>
        public static readonly BindableProperty PagerPaddingProperty =
            BindableProperty.Create<SliderPage, Thickness>(
                p => p.PagerPadding,
                new Thickness(0, 0, 0, 30)
            );

        /// <summary>
        ///     Identifies the PagerXAlign bindable property.
        /// </summary>
        public static readonly BindableProperty PagerXAlignProperty =
            BindableProperty.Create<SliderPage, TextAlignment>(
                p => p.PagerXAlign,
                TextAlignment.Center
            );

        /// <summary>
        ///     Identifies the PagerYAlign bindable property.
        /// </summary>
        public static readonly BindableProperty PagerYAlignProperty =
            BindableProperty.Create<SliderPage, TextAlignment>(
                p => p.PagerYAlign,
                TextAlignment.End
            );

        /// <summary>
        /// Set once per instance on the first appearance and never reset, so the stack cleanup runs
        /// only once for each SliderPage.
        /// </summary>
        private bool displayed;

        /// <summary>
        ///     Gets or sets a value indicating whether it is the first start.
        /// </summary>
        /// <value>
        ///     The value indicating whether it is the first start.
        /// </value>
        public static bool IsFirstStart { get; set; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="SliderPage"/> class.
        ///     Contructor Method For Slider Page.
        /// </summary>
        public SliderPage(bool isFirstStart = true)
        {
            // Builds the six tutorial children from XAML before the navigation bar flag is applied
            // to this page.
            this.InitializeComponent();
            // Static, so each new SliderPage overwrites the value for all readers. It is true
            // unless the caller passes false.
            IsFirstStart = isFirstStart;
            // Turn off the top bar as default after instantiating the component
            NavigationPage.SetHasNavigationBar(this, false);
        }

        public bool IsPagerVisible
        {
            get
            {
                return (bool)this.GetValue(IsPagerVisibleProperty);
            }
            set
            {
                // An unchanged value returns early, so this setter raises no change notification
                // for it.
                if (this.IsPagerVisible == value)
                {
                    return;
                }

                this.SetValue(IsPagerVisibleProperty, value);
                this.OnPropertyChanged();
            }
        }

        public Color PagerItemColor
        {
            get
            {
                return (Color)this.GetValue(PagerItemColorProperty);
            }
            set
            {
                if (this.PagerItemColor == value)
                {
                    return;
                }

                this.SetValue(PagerItemColorProperty, value);
                this.OnPropertyChanged();
            }
        }

        public double PagerMinimumWidth
        {
            get
            {
                return (double)this.GetValue(PagerMinimumWidthProperty);
            }
            // Only code in this assembly can change the minimum width, which defaults to 0.
            internal set
            {
                if (this.PagerMinimumWidth == value)
                {
                    return;
                }

                this.SetValue(PagerMinimumWidthProperty, value);
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// The default of 30 on the bottom edge only, with PagerYAlign End and PagerXAlign Center,
        /// places the pager 30 units above the bottom, centred horizontally.
        /// </summary>
        public Thickness PagerPadding
        {
            get
            {
                return (Thickness)this.GetValue(PagerPaddingProperty);
            }
            set
            {
                if (this.PagerPadding == value)
                {
                    return;
                }

                this.SetValue(PagerPaddingProperty, value);
                this.OnPropertyChanged();
            }
        }

        public TextAlignment PagerXAlign
        {
            get
            {
                return (TextAlignment)this.GetValue(PagerXAlignProperty);
            }
            set
            {
                if (this.PagerXAlign == value)
                {
                    return;
                }

                this.SetValue(PagerXAlignProperty, value);
                this.OnPropertyChanged();
            }
        }

        public TextAlignment PagerYAlign
        {
            get
            {
                return (TextAlignment)this.GetValue(PagerYAlignProperty);
            }
            set
            {
                if (this.PagerYAlign == value)
                {
                    return;
                }

                this.SetValue(PagerYAlignProperty, value);
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        ///     Sets a flag for on appearing.
        /// </summary>
        protected override void OnAppearing()
        {
            // Called before the early return, so the base behaviour still runs each time the page
            // appears, not only the first time.
            base.OnAppearing();

            // evita che venga riscatenato l'evento in caso di riapertura della pagina
            if (this.displayed)
            {
                // Appearing again, for example after a pushed page is popped, must not repeat the
                // removal.
                return;
            }

            // Set before touching the stack, so the cleanup never runs twice for the same
            // instance.
            this.displayed = true;

            // rimuove la pagina video dallo stack di navigazione
            Page lastPage = this.Navigation.NavigationStack.FirstOrDefault(p => p is VideoPage);

            // Only the first VideoPage found is removed; any later ones stay on the stack. Null
            // when no VideoPage is on the stack, which is then left untouched.
            if (lastPage != null)
            {
                this.Navigation.RemovePage(lastPage);
            }
        }
    }
}
