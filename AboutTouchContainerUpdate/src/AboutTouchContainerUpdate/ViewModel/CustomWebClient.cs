/*
 * Every request this WebClient makes, such as the latest-version download, gets
 * Settings.WebTimeout as its timeout in milliseconds.
 */
using System;
using System.Net;
using AboutTouchContainerUpdate.Properties;

namespace AboutTouchContainerUpdate.ViewModel
{
    /// <summary>
    /// WebClient whose requests time out after Settings.WebTimeout.
    /// </summary>
    public class CustomWebClient : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            request.Timeout = Settings.Default.WebTimeout;
            return request;
        }
    }
}
