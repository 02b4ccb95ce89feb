using System;
using Financial.helpers;
using Financial.models;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Financial.views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OTPScreen : ContentPage
    {
        string alertMsg = "";
        ResponseRegistration responseRegistration;

        public OTPScreen(String strResponse)
        {
            InitializeComponent();
            this.responseRegistration = JsonConvert.DeserializeObject<ResponseRegistration>(strResponse);
        }

        void Submit_Clicked(object sender, EventArgs e)
        {
            if (checkValidation())
            {
                DisplayAlert("", alertMsg, "OK");
            }
            else
            {
                if (OTPEntry.Text.Trim().Equals(responseRegistration.dataDetails.OTP))
                {
                    callOTPService();
                }
                else
                {
                    DisplayAlert("", "Invalid OTP.","OK");
                }
            }
        }

        private bool checkValidation()
        {
            bool error = false;
            if (OTPEntry == null || OTPEntry.Text == null || OTPEntry.Text.Trim().Equals(""))
            {
                error = true;
                alertMsg = "Please enter the OTP field";
                OTPEntry.Focus();
                return error;
            }
            return error;
        }

        public async void callOTPService()
        {
            try
            {
                overlay.IsVisible = true;

                string Otp = OTPEntry.Text.Trim();

                RequestRegistration requestRegistration = new RequestRegistration()
                {
                    userName = responseRegistration.dataDetails.UserName,
                    mobileNumber = responseRegistration.dataDetails.MobileNumber,
                    email = responseRegistration.dataDetails.Email,
                    panNumber = responseRegistration.dataDetails.PanNumber,
                    password = responseRegistration.dataDetails.Password,
                    otp = responseRegistration.dataDetails.OTP,
                    id = responseRegistration.dataDetails.Id
                    };

                String value = JsonConvert.SerializeObject(requestRegistration);

                String strResponse = await App.WebserviceManager.CallRestServices(GeneralConstants.OTPModule, value, GeneralConstants.ContentTypeApplicationJson);

                if (!strResponse.Equals(""))
                {
                    if (strResponse.Equals("Failed") || strResponse.Equals("Exception"))
                    {
                        overlay.IsVisible = false;
                        await DisplayAlert("", "Cannot connect to the server. Please try again", "OK");

                    }
                    else
                    {
                        responseRegistration = JsonConvert.DeserializeObject<ResponseRegistration>(strResponse);
                        if (responseRegistration.Status.Equals("OK"))
                        {
                            GeneralConstants.responseRegistration = responseRegistration;
                            var dashboard = new DashboardScreen();
                            await Navigation.PushAsync(dashboard);
                        }
                        else
                        {
                            overlay.IsVisible = false;
                            await DisplayAlert("", responseRegistration.Message??"", "OK");
                        }
                    }
                }
                else
                {
                    overlay.IsVisible = false;
                    await DisplayAlert("", "Cannot connect to the server. Please try again", "OK");
                }
            }
            catch (Exception e)
            {
                overlay.IsVisible = false;
            }
        }
    }

}
