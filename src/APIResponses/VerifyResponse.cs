using System;

namespace APIResponses
{
    /// <summary>
    /// Reply of the code verification: both tokens of the session.
    /// </summary>
    [Serializable]
    public class VerifyResponse
    {
        public string accessToken;
        public string refreshToken;
    }
}
