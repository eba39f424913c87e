/*
 * Carries cookies across WCF client calls. Before each request it builds a Cookie header for the
 * channel's remote URI from one cookie container and returns that URI as correlation state. After
 * the reply, any Set-Cookie header is stored in the same container under that URI, so later
 * requests send it back.
 */
using log4net;
using System;
using System.Net;
using System.Web;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Channels;

namespace WorkBook.WCF {
	public class CookieManagerMessageInspector : IClientMessageInspector
	{
	    /// <summary>
	    /// Lazily created shared instance, so every client using it shares one cookie container.
	    /// </summary>
	    public static readonly Lazy<CookieManagerMessageInspector> Instance = new Lazy<CookieManagerMessageInspector>();    
		public CookieManagerMessageInspector()
		{
		}
	
		public void AfterReceiveReply(ref Message reply, object correlationState)
		{
			var httpResponse = (reply.Properties[HttpResponseMessageProperty.Name] as HttpResponseMessageProperty);
			if (httpResponse != null)
			{
				var setCookieHeader = httpResponse.Headers[HttpResponseHeader.SetCookie];
				if (!string.IsNullOrEmpty(setCookieHeader))
				{
					log.DebugFormat("SetCookie: {0}", setCookieHeader);
					// correlationState is the Uri that BeforeSendRequest returned for this call.
					cookieContainer.SetCookies((Uri) correlationState, setCookieHeader);
				}
			}
		}

	    private System.Net.CookieContainer cookieContainer = new System.Net.CookieContainer();
        public object BeforeSendRequest(ref Message request, System.ServiceModel.IClientChannel channel)
		{
            if (!request.Properties.ContainsKey(HttpRequestMessageProperty.Name))
            {
                // Create the HTTP property when absent; otherwise the cast and header add below
                // would fail.
                request.Properties.Add(HttpRequestMessageProperty.Name, new HttpRequestMessageProperty());
            }

            log.DebugFormat("Setting cookie header: {0}", cookieContainer.GetCookieHeader(channel.RemoteAddress.Uri));
            HttpRequestMessageProperty httpRequest = (HttpRequestMessageProperty)request.Properties[HttpRequestMessageProperty.Name];
            httpRequest.Headers.Add(HttpRequestHeader.Cookie, cookieContainer.GetCookieHeader(channel.RemoteAddress.Uri));

			return channel.RemoteAddress.Uri;
		}

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(CookieManagerMessageInspector));
	}
}
