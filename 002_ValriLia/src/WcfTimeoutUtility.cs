/*
 * Changes the send timeout of a DomainContext's WCF channel. It reads the DomainClient's public
 * ChannelFactory property by reflection and sets SendTimeout on that factory's endpoint binding.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.DomainServices.Client;

namespace ValriLia
{
    public static class WcfTimeoutUtility
    {
        public static void ChangeWcfSendTimeout(DomainContext context, TimeSpan sendTimeout)
        {
            var domainClientType = context.DomainClient.GetType();

            // check binding
            var channelFactoryProperty = domainClientType.GetProperty("ChannelFactory");

            // A DomainClient type without this property cannot be changed, so the call fails with
            // InvalidOperationException.
            if (channelFactoryProperty == null)
            {
                throw new InvalidOperationException("There is no 'ChannelFactory' property on the DomainClient.");
            }

            // The cast throws if the property's value is not a ChannelFactory.
            var factory = (ChannelFactory)channelFactoryProperty.GetValue(context.DomainClient, null);

            factory.Endpoint.Binding.SendTimeout = sendTimeout;
        }
    }
}
