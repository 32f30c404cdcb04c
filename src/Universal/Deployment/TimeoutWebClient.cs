using System;
using System.Net;
using System.Text;

namespace Universal.Deployment
{
    /// <summary>
    /// WebClient with timeout parameter
    /// </summary>
    public class TimeoutWebClient : WebClient
    {
        /// <summary>
        /// Default timeout is 2000 ms
        /// </summary>
        /// <param name="timeout">Timeout time in ms</param>
        public TimeoutWebClient(int timeout = 2000)
        {
            Timeout = timeout;
        }

        public int Timeout { get; private set; }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var request = base.GetWebRequest(address);
            if (request != null)
            {
                // The value is in milliseconds and is applied to every request this client
                // creates. A null request from the base class is returned unchanged.
                request.Timeout = Timeout;
            }
            return request;
        }

        /// <summary>
        /// Add authentication header with login and password
        /// </summary>
        /// <see cref="http://stackoverflow.com/questions/4627463/basic-http-authentication-with-net-webclient-class?rq=1"/>
        public void AddAuth(string login, string password)
        {
            // Credentials are sent as Base64 of UTF-8 "login:password". The header stays on the
            // client, so every later request carries it.
            Headers.Add(HttpRequestHeader.Authorization, "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + password)));
        }
    }
}
