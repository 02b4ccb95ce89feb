using System.Text.RegularExpressions;
using Financial.models;

namespace Financial.helpers
{
    public static class GeneralConstants
    {
        /// <summary>
        /// The server's address, joined in front of each module; by default the server stand-in on
        /// this machine.
        /// </summary>
        public static string BASEURL = "http://127.0.0.1:5080/";

        public const string LoginModule = "api/login";
        public const string RegistrationModule = "api/registration";
        public const string OTPModule = "api/otp";
        public const string ApplicationModule = "api/application";

        public const string ContentTypeApplicationJson = "application/json";

        /// <summary>
        /// The characters the numeric fields accept.
        /// </summary>
        public const string MobileNumberString = "0123456789";

        /// <summary>
        /// The signed-in user, kept by the login and OTP screens for the later ones.
        /// </summary>
        public static ResponseRegistration responseRegistration;

        public static bool IsValid(string email)
        {
            return email != null && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
