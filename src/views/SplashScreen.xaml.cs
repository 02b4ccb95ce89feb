/*
 * Spins an image once over three seconds, sends a "hideFullScreen" message, then pushes the login
 * page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Financial.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplashScreen : ContentPage
    {
        public SplashScreen()
        {
            InitializeComponent();
            // Runs without being awaited, because a constructor cannot await.
            showLoading();
        }
        public async void showLoading()
        {
            await loadingImg.RotateTo(360, 3000, Easing.SinInOut);
            MessagingCenter.Send(this, "hideFullScreen");
            var loginScreen = new LoginScreen();
            await Navigation.PushAsync(loginScreen);
        }
    }
}
