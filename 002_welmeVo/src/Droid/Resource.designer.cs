namespace welmeVo.Droid
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.1.111")]
    public partial class Resource
    {
        static Resource()
        {
            Android.Runtime.ResourceIdManager.UpdateIdValues();
        }

        public partial class Drawable
        {
            // aapt_resource_type 0x07: Resources/drawable/icon.png
            public static int icon = 2131165365;
        }

        public partial class Raw
        {
            // aapt_resource_type 0x0D: Resources/raw/notification_tone.wav
            public static int notification_tone = 2131558401;
        }
    }
}
