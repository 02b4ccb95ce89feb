/*
 * An Entry with a bindable BorderColor that defaults to Color.Default; here the property only
 * stores the value and nothing draws it.
 */
using Xamarin.Forms;

namespace Financial
{
    public class CustomEntry : Entry
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CustomEntry), Color.Default);

        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }
    }
}
