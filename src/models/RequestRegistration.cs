/*
 * One shape shared by registration, OTP and login requests; each server handler reads only its own
 * fields, such as id with otp.
 */
namespace Financial.models
{
    public class RequestRegistration
    {
        public string userName { get; set; }
        public string mobileNumber { get; set; }
        public string email { get; set; }
        public string panNumber { get; set; }
        public string password { get; set; }
        public string otp { get; set; }
        public string id { get; set; }
    }
}
