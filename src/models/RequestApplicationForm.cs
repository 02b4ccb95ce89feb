/*
 * Carries one application as plain strings: the applicant, the applicant's details, the amount,
 * the ID numbers and each picture's data as text.
 */
namespace Financial.models
{
    public class RequestApplicationForm
    {
        /// <summary>
        /// The server's Apply looks the user up by this value, so a null or unregistered number is
        /// refused before anything is stored.
        /// </summary>
        public string userMobile { get; set; }
        public string ApplicationName { get; set; }
        public string Address { get; set; }
        public string Pincode { get; set; }
        public string State { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public string LoadAmt { get; set; }
        public string PanCardNum { get; set; }
        public string AadharNum { get; set; }
        public string UserImg { get; set; }
        public string PanCardImg { get; set; }
        public string AadharFrontImg { get; set; }
        public string AadharBackImg { get; set; }
        public string BankStatementImg { get; set; }
        public string applicationType { get; set; }
    }
}
