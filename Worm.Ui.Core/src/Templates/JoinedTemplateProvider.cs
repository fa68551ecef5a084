/*
 * Combines several template providers into one. TemplateNames concatenates every provider's names,
 * and a template is taken from the first provider that lists its name; when none lists it, the
 * first provider in the array is asked instead. Both cache-clearing calls are forwarded to each
 * provider. The order of the constructor arguments therefore sets lookup priority.
 */
using System.Collections.Generic;
using System.Linq;
using Worm.Attachments;
using Worm.Notification;
using Worm.Scripting;

namespace Worm.Ui.Core.Templates
{
	/// <summary>
	/// Source provider composer
	/// </summary>
	public class JoinedTemplateProvider : TemplateProvider
	{
		private readonly TemplateProvider[] _providers;

		public JoinedTemplateProvider(params TemplateProvider[] providers) : base(false)
		{
			_providers = providers;
		}

		public override IEnumerable<string> TemplateNames
		{
			get { return _providers.SelectMany(p => p.TemplateNames); }
		}

		protected internal override UiTemplate GetTemplateInternal(string templateName, Result result)
		{
			return GetMatchProviders(templateName).Select(p => p.GetTemplateInternal(templateName, result)).FirstOrDefault();
		}

		private IEnumerable<TemplateProvider> GetMatchProviders(string templateName)
		{
			var providers = _providers.Where(p => p.TemplateNames.Contains(templateName));
			if (!providers.Any())
				providers = new[] { _providers.FirstOrDefault() };
			return providers;
		}

		public override void ClearTemplateNamesCache()
		{
			foreach (var provider in _providers)
				provider.ClearTemplateNamesCache();
		}

		public override void ClearTemplateCache()
		{
			foreach (var templateProvider in _providers)
				templateProvider.ClearTemplateCache();
		}

		public T GetProvider<T>() where T : TemplateProvider
		{
			// Compares exact runtime types, so a subclass of T is not returned; the result is null
			// when no provider has that type.
			return _providers.FirstOrDefault(pr => pr.GetType() == typeof(T)) as T;
		}
	}
}
