/*
 * Holds the state of a camera preview view as three bindable properties: the chosen camera, a
 * recording path and a blur flag. Each property setter returns early when the new value equals the
 * current one, and otherwise stores it with SetValue and then raises a property-changed
 * notification under the property's name.
 */
using System;
using Xamarin.Forms;

namespace welmeVo.Pages.Views
{
    public class CameraPreview : View
    {
        /// <summary>
        /// Falls back to the rear camera until a value is set.
        /// </summary>
        public static readonly BindableProperty CameraProperty = BindableProperty.Create("Camera", typeof(CameraOptions), typeof(CameraPreview), CameraOptions.Rear);

        /// <summary>
        /// Null until a path is assigned.
        /// </summary>
        public static readonly BindableProperty RecordingPathProperty = BindableProperty.Create(
            propertyName: "RecordingPath",
            returnType: typeof(string),
            declaringType: typeof(CameraPreview),
            defaultValue: null);

        public static readonly BindableProperty HasBlurProperty = BindableProperty.Create("HasBlur", typeof(bool), typeof(CameraPreview), false);

        public event EventHandler RecordingPathUpdated;

        public CameraOptions Camera
        {
            get => (CameraOptions)GetValue(CameraProperty);
            set
            {
                if (Camera == value) return;

                SetValue(CameraProperty, value);

                OnPropertyChanged();
            }
        }

        public string RecordingPath
        {
            get => (string)GetValue(RecordingPathProperty);
            set
            {
                // Ordinal comparison, so a path differing only in letter case counts as a change,
                // while assigning null over null is skipped.
                if (string.Equals(RecordingPath, value, StringComparison.Ordinal)) return;

                SetValue(RecordingPathProperty, value);

                OnPropertyChanged();
            }
        }

        public bool HasBlur
        {
            get => (bool)GetValue(HasBlurProperty);
            set
            {
                if (HasBlur == value) return;

                SetValue(HasBlurProperty, value);

                OnPropertyChanged();
            }
        }
    }
}
