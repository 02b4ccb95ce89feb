/*
 * Shows a dashboard page with three buttons that start a personal, business or property
 * application, and it handles leaving the page. Each button handler checks the CanApply flag on
 * the shared registration response in GeneralConstants. If the flag is true, it pushes an
 * ApplicationFormScreen for that type; otherwise it shows an alert. Both the back tap and the
 * hardware back button send a "closeApp" message.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Financial.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashboardScreen : ContentPage
    {
        private Boolean canApply;

        private void Personal_Clicked(object sender, EventArgs e)
        {
            // The flag is read when the button is clicked. When it is false, nothing is pushed and
            // the user stays on the dashboard.
            if (Financial.helpers.GeneralConstants.responseRegistration.dataDetails.CanApply)
            {
                // The upper-case type string tells the form which application type to show.
                var page = new ApplicationFormScreen("PERSONAL");
                Navigation.PushAsync(page);
            }
            else
            {
                DisplayAlert("", "Already Applied.", "OK");
            }
        }

        private void Business_Clicked(object sender, EventArgs e)
        {
            if (Financial.helpers.GeneralConstants.responseRegistration.dataDetails.CanApply)
            {
                var page = new ApplicationFormScreen("BUSINESS");
                Navigation.PushAsync(page);
            }
            else {
                DisplayAlert("", "Already Applied.", "OK");
            }

        }

        private void Property_Clicked(object sender, EventArgs e)
        {
            if (Financial.helpers.GeneralConstants.responseRegistration.dataDetails.CanApply)
            {
                var page = new ApplicationFormScreen("PROPERTY");
                Navigation.PushAsync(page);
            }
            else
            {
                DisplayAlert("", "Already Applied.", "OK");
            }
        }

        private void Back_Tapped(object sender, EventArgs e)
        {
            // Any subscriber to "closeApp" receives this page as sender, and does so before the
            // page is popped.
            MessagingCenter.Send(this, "closeApp");
            Navigation.PopAsync();
        }

        public DashboardScreen()
        {
            InitializeComponent();
        }

        public DashboardScreen(Boolean canApply)
        {
            this.canApply = canApply;
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            MessagingCenter.Send(this, "closeApp");
            // Returning true cancels the default back navigation, so leaving is left to the
            // "closeApp" subscribers.
            return true;
        }

    }
}
