// Stand-in for the Facebook SDK's result, token and delegate types (Facebook.Unity).
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET
    }

    public interface IResult
    {
        string Error { get; }

        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    public class AccessToken
    {
        private AccessToken()
        {
        }

        /// <summary>Always null: no one logs in to Facebook here.</summary>
        public static AccessToken CurrentAccessToken => null;

        public string TokenString { get; }

        public string UserId { get; }
    }

    /// <summary>
    /// What the stand-in answers: a login with no error and no token (cancelled) or a failed graph call.
    /// </summary>
    internal sealed class Result : ILoginResult, IGraphResult
    {
        internal Result(string error)
        {
            Error = error;
        }

        public string Error { get; }

        public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();

        public Texture2D Texture => null;
    }
}
