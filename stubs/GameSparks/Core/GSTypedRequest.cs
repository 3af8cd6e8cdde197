// Stand-in for the GameSparks SDK: typed requests and responses.
using System;

namespace GameSparks.Core
{
    /// <summary>
    /// A request of one type. Send hands it to GS, which answers the callback on a later frame,
    /// with the server's error in the response when it failed.
    /// </summary>
    public abstract class GSTypedRequest<TSelf, TResp>
        where TSelf : GSTypedRequest<TSelf, TResp>
        where TResp : GSTypedResponse
    {
        protected readonly GSRequestData request = new GSRequestData();

        private bool _durable;

        protected GSTypedRequest(string requestType)
        {
            request.AddString("@class", "." + requestType);
        }

        protected abstract GSTypedResponse BuildResponse(GSObject response);

        /// <summary>A durable request waits for the connection instead of failing while offline.</summary>
        public TSelf SetDurable(bool durable)
        {
            _durable = durable;
            return (TSelf)this;
        }

        /// <summary>Kept for the SDK's signature: the in-process server always answers on the next frame, within any limit.</summary>
        public TSelf SetMaxResponseTimeInSeconds(int seconds)
        {
            return (TSelf)this;
        }

        /// <summary>Kept for the SDK's signature: a request that is not durable fails at once while offline.</summary>
        public TSelf SetMaxQueueTimeInSeconds(int seconds)
        {
            return (TSelf)this;
        }

        public void Send(Action<TResp> callback)
        {
            GS.Send(request, _durable, response =>
            {
                TResp typed = (TResp)BuildResponse(response);
                if (callback != null)
                    callback(typed);
            });
        }
    }

    /// <summary>The server's answer: "error" holds what went wrong, "scriptData" what the server's script sent back.</summary>
    public class GSTypedResponse
    {
        internal readonly GSData response;

        internal GSTypedResponse(GSData response)
        {
            this.response = response;
        }

        public bool HasErrors
        {
            get { return response.ContainsKey("error"); }
        }

        public GSData Errors
        {
            get { return response.GetGSData("error"); }
        }

        public GSData ScriptData
        {
            get { return response.GetGSData("scriptData"); }
        }
    }
}
