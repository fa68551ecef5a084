/*
 * Provides ASP.NET MVC view helpers for labels, links, status messages, return URLs and forms,
 * plus the Select type that parses a "select" request value. Most link and tag helpers build
 * markup with TagBuilder and turn anonymous attribute objects into dictionaries through
 * HtmlHelper.AnonymousObjectToHtmlAttributes. The two MergeAttrs overloads append values to keys
 * that already exist instead of replacing them. Several helpers read request or route state
 * directly ("returnUrl", "master", "select", "Message", "action", "controller"), so their results
 * depend on the current request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Worm.Core;
using System.Web.Mvc;
using System.Web;
using System.Web.Mvc.Ajax;
using System.Web.Mvc.Html;
using System.Web.Routing;
using ViewEngine = System.Web.Mvc.ViewEngines;


namespace Logistyka.Web.Extensions
{
    public static class HtmlHelperExtensions
    {
        /// <summary>
        /// Adds the CSS class "required" to the label only when the model metadata for the
        /// expression reports IsRequired; otherwise no extra attributes are passed.
        /// </summary>
        public static MvcHtmlString LabelReqFor<TModel, TValue>(this HtmlHelper<TModel> html,
            Expression<Func<TModel, TValue>> expression, string labelText = null)
        {
            var meta = ModelMetadata.FromLambdaExpression(expression, html.ViewData);
            return html.LabelFor(expression, labelText, meta.IsRequired ? new{ @class="required"} : null);
        }

        /// <summary>
        /// Joins values with commas and returns them unencoded through Raw, with no quoting. With a
        /// null format each value's ToString is used, so [1, 2, 3] becomes 1,2,3.
        /// </summary>
        public static IHtmlString JsList<T>(this HtmlHelper html, IEnumerable<T> values, Func<T, string> format)
        {
            return html.Raw(string.Join(",", format == null ? values.Select(v => v.ToString()) : values.Select(format)));
        }


        /// <summary>
        /// Returns the current url including query.
        /// </summary>
        public static string Current(this UrlHelper url)
        {
            return url.RequestContext.HttpContext.Request.RawUrl;
        }

        /// <summary>
        /// Uses the "returnUrl" request value only when it is present and IsLocalUrl accepts it;
        /// otherwise falls back to the raw URL of the current request.
        /// </summary>
        public static string ReturnUrl(this UrlHelper url)
        {
            var returnUrl = url.RequestContext.HttpContext.Request["returnUrl"];
            return returnUrl != null && url.IsLocalUrl(returnUrl) ? returnUrl : url.Current();
        }


        /// <summary>
        /// Returns null instead of a link when "returnUrl" is missing, empty or not local, so views
        /// can emit it unconditionally.
        /// </summary>
        public static MvcHtmlString ReturnLink(this HtmlHelper html, string linkText, object htmlAttributes = null)
        {
            var returnUrl = html.ViewContext.HttpContext.Request["returnUrl"];
            if (string.IsNullOrEmpty(returnUrl) || !new UrlHelper(html.ViewContext.RequestContext).IsLocalUrl(returnUrl))
                return null;
            return new MvcHtmlString(ActionLink(linkText, returnUrl, htmlAttributes));
        }

        /// <summary>
        /// Returns the raw "master" request value, or null when the request has none.
        /// </summary>
        public static string Master(this UrlHelper url)
        {
            return url.RequestContext.HttpContext.Request["master"];
        }

        /// <summary>
        /// The description goes into InnerHtml, which TagBuilder does not encode, and the helper
        /// returns null when the metadata has no description.
        /// </summary>
        public static MvcHtmlString DescriptionFor<TModel, TValue>(
            this HtmlHelper<TModel> html, Expression<Func<TModel, TValue>> expression)
        {
            var md = ModelMetadata.FromLambdaExpression(expression, html.ViewData);

            if (string.IsNullOrEmpty(md.Description))
                return null;

            var span = new TagBuilder("span") { InnerHtml = md.Description };
            span.AddCssClass("description");

            return new MvcHtmlString(span.ToString());
        }

        /// <summary>
        /// The href is "#" followed by the generated URL, so the target ends up in the page
        /// fragment rather than being navigated to directly.
        /// </summary>
        public static MvcHtmlString ActionLinkDetails(
            this HtmlHelper html, string linkText, [AspMvcAction] string action, [AspMvcController] string controller,
            object routeValues = null, object htmlAttributes = null)
        {
            return new MvcHtmlString(ActionLink(linkText, "#" + html.Url(action, controller, routeValues), htmlAttributes));
        }

        /// <summary>
        /// Generates the URL with no route name, letting the route collection pick the first
        /// matching route for the action, controller and values.
        /// </summary>
        public static string Url(this HtmlHelper html, [AspMvcAction] string action, [AspMvcController] string controller, object routeValues)
        {
            return UrlHelper.GenerateUrl(null, action, controller, new RouteValueDictionary(routeValues), html.RouteCollection,
                                         html.ViewContext.RequestContext, false);
        }

        /// <summary>
        /// Default message markup: a p element whose class is "error" or "success", depending on
        /// whether the message was flagged as an error.
        /// </summary>
        public static MvcHtmlString Message(this HtmlHelper html)
        {
            return html.Message("p", err => new { @class = err ? "error" : "success", style = 5 });
        }

        public static MvcHtmlString Message(this HtmlHelper html, string container, Func<bool, object> htmlAttributes = null,
                                            bool renderEmpty = false)
        {
            // ViewData takes precedence over TempData, and a value of either that is not a string
            // counts as no message.
            var message = html.ViewData["Message"] as string ?? html.ViewContext.TempData["Message"] as string;
            if (string.IsNullOrWhiteSpace(message) && !renderEmpty)
                return null;

            // A leading "!" marks an error and is stripped, so "!Save failed" renders "Save
            // failed" with isError true. When renderEmpty is set, a null message renders as an
            // empty tag.
            bool isError = false;
            if (message == null)
                message = "";
            else if (isError = message.StartsWith("!"))
                message = message.Substring(1);

            // The message text is put into InnerHtml without encoding.
            var tag = new TagBuilder(container) { InnerHtml = message };

            // A supplied attribute callback alone decides the attributes, and the default "error"
            // class is added only when no callback is given.
            if (htmlAttributes != null)
                tag.MergeAttributes(HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes(isError)));
            else if (isError)
                tag.AddCssClass("error");

            return new MvcHtmlString(tag.ToString());
        }

        /// <summary>
        /// On the current view the "selected" class is appended to any class already in htmlAttrs
        /// through MergeAttrs, so "btn" becomes "btn selected".
        /// </summary>
        public static MvcHtmlString ActionLinkSelectCurrent(this HtmlHelper html,
            string linkText, [AspMvcAction] string action, [AspMvcController] string controller,
            object routeValues = null, object htmlAttrs = null)
        {
            return html.ActionLink(
                linkText, action, controller, HtmlHelper.AnonymousObjectToHtmlAttributes(routeValues),
                html.IsCurrentView(action, controller) ?
                    MergeAttrs(htmlAttrs, new { @class = "selected" }) :
                    HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttrs));
        }


        /// <summary>
        /// href is set before the merge, and MergeAttributes does not replace existing keys by
        /// default, so an href in htmlAttributes has no effect.
        /// </summary>
        private static string ActionLink(string linkText, [PathReference] string url, object htmlAttributes)
        {
            var link = new TagBuilder("a") { InnerHtml = linkText };
            link.Attributes["href"] = url;
            if (htmlAttributes != null)
                link.MergeAttributes(HtmlHelper.AnonymousObjectToHtmlAttributes(htmlAttributes));

            return link.ToString();
        }


        /// <summary>
        /// Builds a new dictionary from attrs1 and then merges attrs2 into it, so neither argument
        /// is changed.
        /// </summary>
        public static RouteValueDictionary MergeAttrs(object attrs1, object attrs2)
        {
            return MergeAttrs(HtmlHelper.AnonymousObjectToHtmlAttributes(attrs1), attrs2);
        }

        public static MvcHtmlString RenderAttrs(this HtmlHelper html, object attrs)
        {
            var dic = HtmlHelper.AnonymousObjectToHtmlAttributes(attrs);
            // Emits key="value" pairs separated by spaces; the values are not HTML-encoded.
            return new MvcHtmlString(string.Join(" ", from d in dic select d.Key + "=\"" + d.Value + "\""));
        }


        /// <summary>
        /// Mutates and returns attrs1. For a key present in both, the values are joined with a
        /// space: class "a" plus class "b" gives "a b".
        /// </summary>
        private static RouteValueDictionary MergeAttrs(RouteValueDictionary attrs1, object attrs2)
        {
            foreach (var kv in HtmlHelper.AnonymousObjectToHtmlAttributes(attrs2))
                if (attrs1.ContainsKey(kv.Key))
                    attrs1[kv.Key] += " " + kv.Value;
                else
                    attrs1[kv.Key] = kv.Value;
            return attrs1;
        }


        public static MvcHtmlString IfNotNull<T>(this HtmlHelper html, T obj, Func<T, object> value, string defaultValue = "")
        {
            // When obj is null, returns defaultValue without calling value; otherwise it calls
            // ToString on the selector's result.
            return new MvcHtmlString(obj == null ? defaultValue : value(obj).ToString());
        }


        public static MvcForm BeginAutoForm(this HtmlHelper html, [AspMvcAction] string action, 
                                                 [AspMvcController] string controller, object routeValues, 
                                                 string updateTargetId = "details-content",
                                                 object htmlAttributes = null)
        {
            // For Ajax requests, builds an unobtrusive Ajax form whose response replaces the
            // element with id updateTargetId. Otherwise it builds an ordinary POST form with the
            // same action, controller and values.
            if (html.ViewContext.RequestContext.HttpContext.Request.IsAjaxRequest())
                return new AjaxHelper(html.ViewContext, html.ViewDataContainer).BeginForm(action, controller,
                    routeValues, new AjaxOptions { UpdateTargetId = updateTargetId }, htmlAttributes);
            
            return html.BeginForm(action, controller, routeValues, FormMethod.Post, htmlAttributes);
        }

        public static bool IsCurrentView(this HtmlHelper html, string action, string controller = null)
        {
            // Compares with object.Equals against the raw "action" and "controller" values from
            // the controller's value provider, so the comparison is case-sensitive. An empty
            // controller argument skips the controller check.
            var vp = html.ViewContext.Controller.ValueProvider;
            var current = Equals(action, vp.GetValue("action").RawValue);
            if (!string.IsNullOrEmpty(controller))
                current &= Equals(controller, vp.GetValue("controller").RawValue);
            return current;
        }

        public static Select GetSelectParam(this HttpRequestBase request)
        {
            var r = request["select"];
            // A missing or empty "select" value gives null instead of an empty Select.
            return string.IsNullOrEmpty(r) ? null : new Select(r);
        }

        /// <summary>
        /// Checks if razor view with the specifed name exists.
        /// </summary>
        /// <param name="name">File name without extension: "index" not "index.cshtml".</param>
        /// <returns>True if view exists.</returns>
        public static bool ViewExists(this HtmlHelper html, string name)
        {
            var ctx = html.ViewContext.Controller.ControllerContext;
            // Asks all registered view engines for the view without a master name; a non-null View
            // means one of them found it.
            return ViewEngine.Engines.FindView(ctx, name, null).View != null;
        }
    }



    /// <summary>
    /// Holds a key and optional data split from one string at the first hyphen: "edit-12-3" gives
    /// Key "edit" and Data "12-3". Null or empty input leaves both fields null, and ToString
    /// rebuilds the string through Param.
    /// </summary>
    public sealed class Select
    {
        public readonly string Key;
        public readonly string Data;

        public Select(string data)
        {
            if (string.IsNullOrEmpty(data))
                return;

            var s = data.Split(new[]{ '-' }, 2);
            Key = s[0];
            if(s.Length>1) Data = s[1];
        }

        public override string ToString()
        {
            return Param(Key, Data);
        }

        public static string Param(string key, object data = null)
        {
            // Omits the separator when data is null, so Param("edit") is "edit" and Param("edit",
            // 5) is "edit-5".
            return data == null ? key : key + "-" + data;
        }
    }
}
