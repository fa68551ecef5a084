/*
 * An MVC action filter that decides whether an action may run. Before the action it looks up the
 * business user for the request's principal. An anonymous request, or one with no business user,
 * is redirected to Account/LogOn with the referrer as ReturnUrl. A filter built with no
 * permissions lets any such logged-in user through. Otherwise the stored permission ids and right
 * go to HasAccessToAny, and a false result swaps the action for the AccessDenied view.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Logistyka.Web.Extensions;
using Lorvirix.Manufacture.Business;
using Worm.Authentication;

namespace Logistyka.Web.Controllers
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    internal class AuthorizeAccessAttribute : ActionFilterAttribute
    {
        private readonly IEnumerable<int> _permissions;
        private readonly AccessRights _right;


        public AuthorizeAccessAttribute()
        {
            // A null list is what makes OnActionExecuting skip the permission test, so only the
            // login check applies.
            _permissions = null;
            _right = AccessRights.Nothing;
        }



        public AuthorizeAccessAttribute(Permission permission, AccessRights right)
        {
            // Permissions are kept as int ids because that is the form HasAccessToAny takes.
            _permissions = new[]
            {
                (int) permission
            };
            _right = right;
        }


        

        public AuthorizeAccessAttribute(Permission permission1, Permission permission2, AccessRights right)
        {
            _permissions = new[]
            {
                (int) permission1,
                (int) permission2
            };
            _right = right;
        }


        

        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            base.OnActionExecuting(filterContext);

            var user = filterContext.HttpContext.User.BusUser();
            if (!filterContext.HttpContext.User.Identity.IsAuthenticated || user == null)
            {
                filterContext.Result = new RedirectToRouteResult(new System.Web.Routing.RouteValueDictionary(
                    new
                    {
                        controller = "Account",
                        action = "LogOn",
                        ReturnUrl = filterContext.HttpContext.Request.UrlReferrer
                    }));
                // Returning here matters: user may be null, and the permission test below would
                // dereference it.
                return;
            }
            if (_permissions == null || user.HasAccessToAny(_permissions, _right))
            {
                return;
            }
            // Setting Result stops the action from running and renders this view instead.
            filterContext.Result = new ViewResult {ViewName = "AccessDenied"};
        }
    }
}
