/*
 * The reply every server module sends: Status and Message, with the user's DataDetails attached on
 * some replies only.
 */
namespace Financial.models
{
    public class ResponseRegistration
    {
        public string Status { get; set; }
        public string Message { get; set; }
        public DataDetails dataDetails { get; set; }
    }

    public class DataDetails
    {
        public string Id { get; set; }
        public string UserName { get; set; }
        public string MobileNumber { get; set; }
        public string Email { get; set; }
        public string PanNumber { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// The server sets this true on registration and false once it stores that user's
        /// application.
        /// </summary>
        public bool CanApply { get; set; }
    }
}
