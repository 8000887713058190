// Stand-in for the PlayFab SDK's error report (PlayFab.PlayFabError, PlayFab.PlayFabErrorCode).
namespace PlayFab
{
    /// <summary>
    /// Error codes. Errors the stand-in raises itself (not logged in, no device id, no Facebook
    /// login) carry no named code.
    /// </summary>
    public enum PlayFabErrorCode
    {
        AccountAlreadyLinked = 1011
    }

    public class PlayFabError
    {
        public PlayFabErrorCode Error;
        public string ErrorMessage;

        internal PlayFabError(string message)
        {
            ErrorMessage = message;
        }
    }
}
