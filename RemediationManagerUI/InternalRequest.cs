using System;
using RemediationServiceContractLib;

namespace RemediationManagerUI
{
    /// <summary>
    /// A request this window sent: the file it names, its kind, and the service's last word on it.
    /// </summary>
    public class InternalRequest
    {
        public InternalRequest(string path, RequestType type)
        {
            Path = path;
            Type = type;
        }

        public string Path { get; private set; }
        public RequestType Type { get; private set; }
        public RequestInfo CurrentServiceSideInfo { get; set; }
    }

    public class TextArgs : EventArgs
    {
        public TextArgs(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }
    }
}
