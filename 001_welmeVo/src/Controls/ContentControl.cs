/*
 * Displays a view built from a template that TemplateSelector picks for Child. Whenever either
 * property changes and a selector is set, the content is rebuilt: the old content is notified and
 * cleared if it implements INavigationInfo, then a new view is created for a non-null Child and
 * notified that it will appear.
 */
using System;

using Xamarin.Forms;

namespace welmeVo.Controls
{
    public class ContentControl : Xamarin.Forms.ContentView
    {
        /// <summary>
        /// Any object; it is only handed to the selector, which decides which template fits it.
        /// </summary>
        public object Child
        {
            get { return GetValue(ChildProperty); }
            set
            {
                if (object.Equals(Child, value))
                    return;
                SetValue(ChildProperty, value);
                OnPropertyChanged(nameof(Child));
            }
        }
        public DataTemplateSelector TemplateSelector
        {
            get { return (DataTemplateSelector)GetValue(TemplateSelectorProperty); }
            set
            {
                if (object.Equals(TemplateSelector, value))
                    return;
                SetValue(TemplateSelectorProperty, value);
                OnPropertyChanged(nameof(TemplateSelector));
            }
        }

        public static readonly BindableProperty ChildProperty =
            BindableProperty.Create<ContentControl, object>(
                x => x.Child,
                null, 
                BindingMode.OneWay,
                null,
                OnObjectChanged);


        public static readonly BindableProperty TemplateSelectorProperty =
            BindableProperty.Create<ContentControl, DataTemplateSelector>(
                x => x.TemplateSelector,
                null,
                BindingMode.OneWay,
                propertyChanged: OnTemplateSelectorChanged);

        private static void OnObjectChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((ContentControl)bindable).ObjectChanged(bindable, oldvalue, newvalue);
        }

        /// <summary>
        /// Passes nulls because the rebuild reads the current Child and selector; with no selector,
        /// Content is left as it is.
        /// </summary>
        private void ObjectChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (TemplateSelector != null)
            {
                TemplateSelectorChanged(bindable, null, null);
            }
        }

        private static void OnTemplateSelectorChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            ((ContentControl)bindable).TemplateSelectorChanged(bindable, oldvalue, newvalue);
        }

        private void TemplateSelectorChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var cc = (ContentControl)bindable;
            var selector = cc.TemplateSelector;

            if (selector != null)
            {
                // Content that is not INavigationInfo is not cleared here, only replaced below, so
                // with a null Child it stays shown.
                if (cc.Content is INavigationInfo)
                {
                    (cc.Content as INavigationInfo).ViewWillDisappear();
                    cc.Content = null;
                }
                if (Child != null)
                {
                    var template = (DataTemplate)selector.SelectTemplate(Child, this);
                    // CreateContent returns object; this cast throws if the template yields
                    // anything other than a View.
                    var content = (View)template.CreateContent();
                    cc.Content = content;
                    (cc.Content as INavigationInfo)?.ViewWillAppear();
                }
            }
        }
    }
}
