// Stand-in for the Facebook SDK's result interfaces (IResult, ILoginResult, IGraphResult) and their one implementation.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    /// <summary>
    /// Unlike the SDK's ILoginResult, this has no AccessToken property, so the token is only in
    /// ResultDictionary.
    /// </summary>
    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
    }

    internal class ResultBase : ILoginResult, IGraphResult
    {
        public string Error { get; set; }
        public IDictionary<string, object> ResultDictionary { get; private set; } = new Dictionary<string, object>();
        public string RawResult { get; set; }
        public bool Cancelled { get; set; }
    }
}
