/*
 * Posts a login form to the configured authentication URL and returns the trimmed response body as
 * the session token inside a GetTokenResult. With single sign-on it sends only the Windows user
 * name and lets WebClient authenticate with the process's default credentials; otherwise it sends
 * user and password. WebException failures come back in Message instead of being thrown; other
 * exceptions pass to the caller.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using ELVAZO.NetworkClient.Model;

namespace ELVAZO.NetworkClient.Resources
{
    public static class SecurityTokenServiceProvider
    {
        /// <summary>
        /// Asks the sign-on service for a session token: for the Windows user with single sign-on, else for user and password.
        /// </summary>
        public static GetTokenResult GenerateSessionToken(SessionData sessionData)
        {
            NameValueCollection form = new NameValueCollection();
            form["user"] = sessionData.LoginSingleSignOn ? Environment.UserName : sessionData.LoginUserId;

            if (!sessionData.LoginSingleSignOn)
            {
                form["password"] = sessionData.LoginPassword;
            }

            GetTokenResult result = new GetTokenResult();

            try
            {
                using (WebClient client = new WebClient())
                {
                    client.UseDefaultCredentials = sessionData.LoginSingleSignOn;
                    result.Token = Encoding.UTF8.GetString(client.UploadValues(sessionData.ConfigClient.AuthenticationServiceUrl, form)).Trim();
                    // An empty response body gives Success false, with Token empty and Message
                    // unset.
                    result.Success = result.Token.Length > 0;
                }
            }
            catch (WebException ex)
            {
                result.Message = ex.Message;

                // When the server sent an error response, its body replaces the exception text as
                // the message.
                if (ex.Response != null)
                {
                    using (StreamReader reader = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        result.Message = reader.ReadToEnd().Trim();
                    }
                }
            }

            return result;
        }
    }
}
