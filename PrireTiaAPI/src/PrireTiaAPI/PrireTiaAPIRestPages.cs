using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;

namespace PrireTiaAPI
{
    /// <summary>
    /// The processor page (PrireTiaAPIGlobals.SiteProcessorRestApi): the JSON body of one action in,
    /// the result of that member of the shared API (PrireTiaAPICore.GetCurrentAPI) out as JSON, the
    /// form PostRestRequest reads.
    /// </summary>
    public class PrireTiaAPIRestProcessor : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            MethodInfo member = FindAction(context.Request.QueryString["action"]);
            if (member == null)
            {
                context.Response.StatusCode = 404;
                return;
            }

            // The client sends "Basic DKP:Heslo"; the password serves when the settings hold none.
            String heslo = null;
            String authorization = context.Request.Headers["Authorization"];
            if (authorization != null && authorization.StartsWith("Basic "))
            {
                String pair = Encoding.ASCII.GetString(Convert.FromBase64String(authorization.Substring(6)));
                heslo = pair.Substring(pair.IndexOf(':') + 1);
            }
            PrireTiaAPI api = PrireTiaAPICore.GetCurrentAPI(false, heslo);

            String body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            ParameterInfo[] pars = member.GetParameters();
            object[] args = pars.Length == 0 ? new object[0] : new[] { JsonHelper.Deserialize(body, pars[0].ParameterType) };

            object result = member.Invoke(api, args);
            context.Response.ContentType = "application/json";
            context.Response.Write(JsonHelper.Serialize(result));
        }

        /// <summary>
        /// The members reachable as actions: one taking parameters that name their action
        /// (IRestApiParams.GetRestAction), or one without parameters under its own name; and the two
        /// the client posts under names of its own (PrintPlainTextTemplated, PrintUnsent).
        /// </summary>
        internal static Dictionary<String, MethodInfo> Actions()
        {
            var actions = new Dictionary<String, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (MethodInfo m in typeof(PrireTiaAPI).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                ParameterInfo[] pars = m.GetParameters();
                String action = null;
                if (m.IsSpecialName || m.Name == "Close")
                    continue;
                if (pars.Length == 0)
                    action = m.Name;
                else if (pars.Length == 1 && typeof(IRestApiParams).IsAssignableFrom(pars[0].ParameterType) && !pars[0].ParameterType.IsAbstract)
                    action = ((IRestApiParams)Activator.CreateInstance(pars[0].ParameterType, true)).GetRestAction().Trim('/');
                // Where members share parameters (TlacTextu, TlacTextuSablona), the one named as the action takes it.
                if (action != null && (!actions.ContainsKey(action) || m.Name == action))
                    actions[action] = m;
            }
            actions["PrintPlainTextTemplated"] = typeof(PrireTiaAPI).GetMethod("TlacTextuSablona");
            actions["PrintUnsent"] = typeof(PrireTiaAPI).GetMethod("TlacNeodoslane");
            return actions;
        }

        internal static MethodInfo FindAction(String action)
        {
            MethodInfo member;
            return Actions().TryGetValue((action ?? String.Empty).Trim('/'), out member) ? member : null;
        }
    }

    /// <summary>The help page (PrireTiaAPIGlobals.SiteHelp): the actions and the members they call.</summary>
    public class PrireTiaAPIRestHelp : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            context.Response.Write("POST " + PrireTiaAPIGlobals.RestUrl + "/api/<action>, body and answer JSON\n\n");
            foreach (KeyValuePair<String, MethodInfo> action in PrireTiaAPIRestProcessor.Actions())
            {
                ParameterInfo[] pars = action.Value.GetParameters();
                context.Response.Write(action.Key + "\t" + action.Value.Name + "(" + (pars.Length == 0 ? "" : pars[0].ParameterType.Name) + ") -> " + action.Value.ReturnType.Name + "\n");
            }
        }
    }

    /// <summary>The configuration page (PrireTiaAPIGlobals.SiteRestConfiguration): the application's settings.</summary>
    public class PrireTiaAPIRestConfiguration : IHttpHandler
    {
        public bool IsReusable
        {
            get { return true; }
        }

        public void ProcessRequest(HttpContext context)
        {
            context.Response.ContentType = "text/plain";
            foreach (String key in ConfigurationSettings.AppSettings.AllKeys)
            {
                String value = ConfigurationSettings.AppSettings[key];
                context.Response.Write(key + " = " + (key == PrireTiaAPIGlobals.ConstHeslo && !String.IsNullOrEmpty(value) ? "***" : value) + "\n");
            }
        }
    }
}
