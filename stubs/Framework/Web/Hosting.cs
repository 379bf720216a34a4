// Stand-in for the maker's web host and sign-in service: maps page URLs to page classes, sets
// the signed-in user's roles, shows errors, and the root pages Login, Default and Empty.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using FendaVan.Web.Pages;
using Forks.EnterpriseServices.DomainObjects2;

namespace FendaVan.WebPluginFramework
{
    /// <summary>Serves /A_/B_/Name.aspx with the page class whose full name ends in .Web.Pages.A_.B_.Name (any case).</summary>
    public class PageFactory : IHttpHandlerFactory
    {
        static Dictionary<string, Type> sPages;

        internal static Dictionary<string, Type> Pages
        {
            get
            {
                if (sPages == null)
                {
                    var d = new Dictionary<string, Type>();
                    foreach (var t in DmoDatabase.ProjectTypes().Where(t => typeof(Page).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters))
                    {
                        int i = t.FullName.LastIndexOf(".Web.Pages.", StringComparison.Ordinal);
                        if (i >= 0)
                            d[t.FullName.Substring(i + 11).ToLowerInvariant()] = t;
                    }
                    sPages = d;
                }
                return sPages;
            }
        }

        static string Key(string appRelativePath)
        {
            var p = appRelativePath.TrimStart('~', '/');
            if (p.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase))
                p = p.Substring(0, p.Length - 5);
            return p.Replace('/', '.').ToLowerInvariant();
        }

        /// <summary>Whether a page of that name stands in the folder of the current page.</summary>
        internal static bool Exists(Page page, string name)
        {
            var path = page.Request.AppRelativeCurrentExecutionFilePath;
            return Pages.ContainsKey(Key(path.Substring(0, path.LastIndexOf('/') + 1) + name));
        }

        public IHttpHandler GetHandler(HttpContext context, string requestType, string url, string pathTranslated)
        {
            if (!Pages.TryGetValue(Key(context.Request.AppRelativeCurrentExecutionFilePath), out var type))
                throw new HttpException(404, "没有这个页面: " + url);
            return (IHttpHandler)Activator.CreateInstance(type, true);
        }

        public void ReleaseHandler(IHttpHandler handler) { }
    }

    /// <summary>Gives the signed-in user its roles, creates the database at the first request, and shows an error's message as a page.</summary>
    public class UserModule : IHttpModule
    {
        public void Init(HttpApplication app)
        {
            using (Dmo.NewSession()) { }
            app.PostAuthenticateRequest += (s, e) =>
            {
                var ctx = app.Context;
                if (ctx.User == null || !ctx.User.Identity.IsAuthenticated)
                    return;
                var user = BLContext.User;
                ctx.User = user == null ? new GenericPrincipal(new GenericIdentity(""), new string[0]) : (IPrincipal)new UserPrincipal(ctx.User.Identity, user);
            };
            app.Error += (s, e) =>
            {
                var ex = app.Server.GetLastError();
                while ((ex is HttpUnhandledException || ex is System.Reflection.TargetInvocationException) && ex.InnerException != null)
                    ex = ex.InnerException;
                if (ex is HttpException h && h.GetHttpCode() == 404)
                    return;
                Console.Error.WriteLine(app.Request.RawUrl + ": " + app.Server.GetLastError());
                app.Server.ClearError();
                app.Response.Clear();
                app.Response.ContentType = "text/html";
                app.Response.Write("<!DOCTYPE html><html><head><meta charset='utf-8'/><title>错误</title></head><body><div class='error'>"
                    + HttpUtility.HtmlEncode(ex.Message) + "</div><a href='javascript:history.back()'>返回</a></body></html>");
            };
        }

        public void Dispose() { }

        class UserPrincipal : IPrincipal
        {
            readonly WpfUser mUser;
            public UserPrincipal(IIdentity identity, WpfUser user) { Identity = identity; mUser = user; }
            public IIdentity Identity { get; }
            public bool IsInRole(string role) { return mUser.IsInRole(role); }
        }
    }
}

namespace FendaVan.WebPluginFramework.Web.Pages
{
    using FendaVan.WebControls2;

    /// <summary>Signs a user in with name and password (the stand-in for the sign-in service).</summary>
    public class Login : Page
    {
        protected override void Render(HtmlTextWriter writer)
        {
            string message = "";
            if (Request.HttpMethod == "POST")
            {
                var user = WpfUser.Find(Request.Form["UserName"] ?? "");
                if (user != null && user.Available && user.Password == Request.Form["Password"])
                {
                    FormsAuthentication.SetAuthCookie(user.Name, false);
                    Response.Redirect(Request.QueryString["ReturnUrl"] ?? "Default.aspx");
                    return;
                }
                message = "<p class='error'>用户名或密码错误</p>";
            }
            writer.Write("<!DOCTYPE html><html><head><meta charset='utf-8'/><title>登录</title></head><body><h1>登录</h1>" + message
                + "<form method='post'><p>用户名 <input name='UserName'/></p><p>密码 <input name='Password' type='password'/></p>"
                + "<p><input type='submit' value='登录'/></p></form></body></html>");
        }
    }

    /// <summary>A link to every page, then the center parts by grade.</summary>
    public class Default : FendaVan.WebPluginFramework.Pages.ServerPage
    {
        protected override void InitForm(System.Web.UI.HtmlControls.HtmlForm form)
        {
            mTitle.Title = "首页";
            var links = "<ul>" + string.Concat(PageFactory.Pages.Where(p => p.Value.Namespace.Contains(".Web.Pages.") && p.Key.Contains("."))
                .OrderBy(p => p.Key).Select(p => "<li><a href='" + p.Value.FullName.Substring(p.Value.FullName.LastIndexOf(".Web.Pages.", StringComparison.Ordinal) + 11).Replace('.', '/')
                + ".aspx'>" + HttpUtility.HtmlEncode(p.Value.Name) + "</a></li>")) + "</ul>";
            form.Controls.Add(new LiteralControl("<p>" + HttpUtility.HtmlEncode(User.Identity.Name) + " <a href='Login.aspx'>重新登录</a></p>" + links));
            mParts = DmoDatabase.ProjectTypes().Where(t => typeof(ICenterPart).IsAssignableFrom(t) && !t.IsInterface && !t.IsAbstract)
                .Select(t => (ICenterPart)Activator.CreateInstance(t)).OrderBy(p => p.Grade).ToList();
            foreach (var p in mParts)
                form.Controls.Add(p.CreateControl());
        }

        List<ICenterPart> mParts;

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            foreach (var p in mParts)
                p.DataBind();
        }
    }

    public class Empty : Page
    {
        protected override void Render(HtmlTextWriter writer) { writer.Write("<!DOCTYPE html><html><body></body></html>"); }
    }
}
