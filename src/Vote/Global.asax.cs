/*
 * Holds the application-level event handlers, and only the authentication one does any work. For a
 * request authenticated by a forms ticket, it replaces the current user with a GenericPrincipal
 * whose roles come from the ticket's UserData. This lets role checks see those roles.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;

namespace helpdesk
{
    public class @global : System.Web.HttpApplication
    {

        protected void Application_Start(object sender, EventArgs e)
        {

        }

        protected void Session_Start(object sender, EventArgs e)
        {

        }

        protected void Application_BeginRequest(object sender, EventArgs e)
        {

        }

        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {

            if (HttpContext.Current.User != null)
            {
                if (HttpContext.Current.User.Identity.IsAuthenticated)
                {
                    if (HttpContext.Current.User.Identity is System.Web.Security.FormsIdentity)
                    {
                        FormsIdentity id =
                            (FormsIdentity)HttpContext.Current.User.Identity;
                        string userData = id.Ticket.UserData;
                        // UserData is split on ';', so "admin;editor" gives two roles, while an
                        // empty UserData gives a single empty role.
                        string[] roles = userData.Split(new char[] { ';' });
                        HttpContext.Current.User =
                            new System.Security.Principal.GenericPrincipal(id, roles);
                    }
                }
            }
        }

        protected void Application_Error(object sender, EventArgs e)
        {

        }

        protected void Session_End(object sender, EventArgs e)
        {

        }

        protected void Application_End(object sender, EventArgs e)
        {

        }
    }
}
