/*
 * HTTP module that rewrites incoming URLs before ASP.NET handles them. A request whose URL
 * contains the REST path is routed by what follows that path: no segment goes to the help page,
 * and two segments go to the help page or the REST processor page for the named action. Any other
 * count ends with 404. Outside the REST path, one fixed app-relative path is sent to the REST
 * configuration page, and every other request passes through unchanged.
 */
using System;
using System.Text;
using System.Web;

namespace PrireTiaAPI
{
    public class PrireTiaAPIRestModule: IHttpModule
    {
        String staticRestPath = PrireTiaAPIGlobals.RestUrl;
        public PrireTiaAPIRestModule()
        {
            
        }

        void context_BeginRequest(object sender, EventArgs e)
        {
            // RawUrl is lowercased before matching, so the action passed on below is lowercase
            // too.
            String path = HttpContext.Current.Request.RawUrl.ToLower();
            
            
            // IndexOf finds the REST path anywhere in the URL, not only at its start. The rest of
            // the URL is split on '/' with empty entries dropped, so a remainder of
            // "/x/dokladinfo/" gives two segments.
            Int32 restIndex = path.IndexOf(staticRestPath);
            if (restIndex > -1)
            {
                path = path.Substring(restIndex + staticRestPath.Length);
                var pars = path.Split(new Char[]{'/'}, StringSplitOptions.RemoveEmptyEntries); // /api[0]/DokladInfo[1]
                // With exactly two segments, the second one picks the target: the help page, or
                // SiteProcessorRestApi with the action appended, e.g. "dokladinfo" becomes
                // SiteProcessorRestApi + "dokladinfo".
                if (pars.Length == 2)
                {
                    var rApi = pars[0]; // /api
                    var action = pars[1];

                    {
                        String mapTo = String.Empty;

                        if (action == PrireTiaAPIGlobals.ResetActionUrlHelp)
                        {
                            mapTo = PrireTiaAPIGlobals.SiteHelp;
                        }
                        else
                        {
                            mapTo = PrireTiaAPIGlobals.SiteProcessorRestApi + action;
                        }
                            
                        // Returning right after RewritePath leaves the rest of the pipeline to
                        // serve the rewritten path.
                        HttpContext.Current.RewritePath(mapTo, true);
                        return;
                    }
                }
                else if (pars.Length == 0)
                {
                    // When nothing follows the REST path, the help page is shown.
                    HttpContext.Current.RewritePath(PrireTiaAPIGlobals.SiteHelp);
                    return;
                }
                else
                {
                    // One segment, or more than two, gets a 404, and Response.End stops any
                    // further processing of the request.
                    HttpContext.Current.Response.StatusCode = 404;
                    HttpContext.Current.Response.End();
                    return;
                }

                
            }
            else if (HttpContext.Current.Request.AppRelativeCurrentExecutionFilePath == StringResources.GetString(797354733)) 
            {
                // Outside the REST path, a request whose app-relative path equals a string from
                // StringResources is mapped to the REST configuration page.
                HttpContext.Current.RewritePath(PrireTiaAPIGlobals.SiteRestConfiguration);
            }
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Hooks BeginRequest, so the rewrite happens before ASP.NET picks a handler for the
        /// request.
        /// </summary>
        public void Init(HttpApplication context)
        {
            context.BeginRequest += new EventHandler(context_BeginRequest);
        }
    }
}
