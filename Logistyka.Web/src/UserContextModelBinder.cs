/*
 * Model binder that fills the current user and employee into each IUserContext model it creates,
 * before its properties are bound; a model type without that interface fails the cast.
 */
using System.Web.Mvc;
using Logistyka.Web.Extensions;

namespace Logistyka.Web
{
	public sealed class UserContextModelBinder : DefaultModelBinder
	{
		protected override object CreateModel(ControllerContext controllerContext, ModelBindingContext bindingContext, System.Type modelType)
		{
			var model = (IUserContext) base.CreateModel(controllerContext, bindingContext, modelType);
			var user = controllerContext.HttpContext.User;
			model.User = user.BusUser();
			model.Employee = user.BusEmployee();
			return model;
		}
	}
}
