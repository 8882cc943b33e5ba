// Sign-in stand-in: the system's sign-in is not part of this project. This module signs each request in
// as the user that the appSettings key "SignInUser" names (a sCode of bscdataperson).
using System;
using System.Configuration;
using System.Security.Principal;
using System.Web;

namespace stubs
{
    public class SignInStubModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += delegate(object sender, EventArgs e)
            {
                GenericIdentity identity = new GenericIdentity(ConfigurationManager.AppSettings["SignInUser"]);
                application.Context.User = new GenericPrincipal(identity, new string[0]);
            };
        }

        public void Dispose()
        {
        }
    }
}
