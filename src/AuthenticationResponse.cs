namespace AlsaBex
{
    /// <summary>
    /// The portal's JSON answer to a status update.
    /// </summary>
    class AuthenticationResponse
    {
        public string code { get; set; }
        public string message { get; set; }
    }
}
