/*
 * The result of a token request: a success flag, a token and a message. ToString shows the flag
 * and the message but never the token.
 */
namespace ELVAZO.NetworkClient.Model
{
    public class GetTokenResult
    {
        public bool Success { get; set; }

        public string Token { get; set; }

        public string Message { get; set; }

        public override string ToString()
        {
            return string.Format("Erfolg: {0}, Meldung: {1}", this.Success, this.Message);
        }
    }
}
