/*
 * Lets WCF configuration attach a message inspector to client endpoints. The extension element
 * names and creates CookieManagerEndpointBehavior, which adds the inspector while the client is
 * set up.
 */
using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace WorkBook.WCF
{
    public class CookieManagerBehaviorExtension : BehaviorExtensionElement
    {
        /// <summary>
        /// WCF uses this type to match the configured behavior with what CreateBehavior returns.
        /// </summary>
        public override Type BehaviorType
        {
            get { return typeof(CookieManagerEndpointBehavior); }
        }

        protected override object CreateBehavior()
        {
            return new CookieManagerEndpointBehavior();
        }
    }

    public class CookieManagerEndpointBehavior : IEndpointBehavior
    {
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {

        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // Each client runtime that the behavior is applied to gets the object held by
            // CookieManagerMessageInspector.Instance.Value. The service-side, binding and
            // validation hooks do nothing.
            clientRuntime.MessageInspectors.Add(CookieManagerMessageInspector.Instance.Value);
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {

        }

        public void Validate(ServiceEndpoint endpoint)
        {

        }
    }
}
