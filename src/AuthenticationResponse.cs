namespace AlsaBex
{
    /// <summary>
    /// The portal's JSON answer to the sign-in and to a status update.
    /// </summary>
    class AuthenticationResponse
    {
        public string code { get; set; }
        public string message { get; set; }
        public string hash { get; set; }
    }
}
