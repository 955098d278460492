// Stand-in for UniRx's WWWErrorException: the error of an ObservableWWW request, with the HTTP status read from WWW.error.
using System;
using System.Collections.Generic;
using System.Net;
using UnityEngine;

namespace UniRx
{
    public class WWWErrorException : Exception
    {
        public string RawErrorMessage { get; private set; }
        public bool HasResponse { get; private set; }
        public string Text { get; private set; }
        public HttpStatusCode StatusCode { get; private set; }
        public Dictionary<string, string> ResponseHeaders { get; private set; }
        public WWW WWW { get; private set; }

        public WWWErrorException(WWW www, string text)
        {
            WWW = www;
            RawErrorMessage = www.error;
            ResponseHeaders = www.responseHeaders;
            HasResponse = false;
            Text = text;

            string[] splitted = RawErrorMessage.Split(' ', ':');
            int statusCode;
            if (splitted.Length != 0 && int.TryParse(splitted[0], out statusCode))
            {
                HasResponse = true;
                StatusCode = (HttpStatusCode)statusCode;
            }
        }

        public override string ToString()
        {
            string text = Text;
            if (string.IsNullOrEmpty(text))
            {
                return RawErrorMessage;
            }
            return RawErrorMessage + " " + text;
        }
    }
}
