// Stand-in of the shop host's web framework and models (Nop.Web.Framework, Nop.Web.Models,
// Nop.Web.Areas.Admin.Models): the types that the plugin calls. Not the host's own code.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Data;
using Nop.Services.Common;
using Nop.Services.Localization;
using Nop.Services.Security;

namespace Nop.Web.Framework
{
    public static class AreaNames
    {
        public const string Admin = "Admin";
    }

    /// <summary>The signed-in customer is the one whose id the sign-in cookie holds; anyone else is a guest.</summary>
    public class WebWorkContext : IWorkContext
    {
        public const string CustomerCookieName = "Nop.Customer";
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly NopDataStore _data;

        public WebWorkContext(IHttpContextAccessor httpContextAccessor, NopDataStore data)
        {
            _httpContextAccessor = httpContextAccessor;
            _data = data;
        }

        public Task<Customer> GetCurrentCustomerAsync()
        {
            var cookie = _httpContextAccessor.HttpContext?.Request.Cookies[CustomerCookieName];
            // This stub matches the cookie against the customer id and gives anyone else a new
            // Customer that is never stored. nopCommerce keys its customer cookie by customer GUID
            // and saves a guest record.
            return Task.FromResult(_data.Customers.FirstOrDefault(c => c.Id.ToString() == cookie) ?? new Customer());
        }
    }

    /// <summary>The current store is the one whose URL names the request's host, else the first one.</summary>
    public class WebStoreContext : IStoreContext
    {
        public const string StoreScopeAttribute = "AdminAreaStoreScopeConfiguration";
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly NopDataStore _data;
        private readonly IWorkContext _workContext;
        private readonly IGenericAttributeService _genericAttributeService;

        public WebStoreContext(IHttpContextAccessor httpContextAccessor, NopDataStore data, IWorkContext workContext, IGenericAttributeService genericAttributeService)
        {
            _httpContextAccessor = httpContextAccessor;
            _data = data;
            _workContext = workContext;
            _genericAttributeService = genericAttributeService;
        }

        public Task<Store> GetCurrentStoreAsync()
        {
            var host = _httpContextAccessor.HttpContext?.Request.Host.Host;
            return Task.FromResult(_data.Stores.FirstOrDefault(s => new Uri(s.Url).Host == host) ?? _data.Stores.First());
        }

        /// <summary>The store chosen by the admin, or 0 (all stores) while there is only one store.</summary>
        public async Task<int> GetActiveStoreScopeConfigurationAsync()
        {
            if (_data.Stores.Count < 2)
                return 0;
            var storeId = await _genericAttributeService.GetAttributeAsync<int>(await _workContext.GetCurrentCustomerAsync(), StoreScopeAttribute);
            return _data.Stores.Any(s => s.Id == storeId) ? storeId : 0;
        }
    }
}

namespace Nop.Web.Framework.Controllers
{
    public abstract class BaseController : Controller
    {
        public static IActionResult AccessDenied() => new ContentResult { StatusCode = StatusCodes.Status403Forbidden, Content = "Access denied." };

        protected virtual IActionResult AccessDeniedView() => AccessDenied();
    }

    public abstract class BasePluginController : BaseController
    {
    }
}

namespace Nop.Web.Framework.Mvc.Filters
{
    /// <summary>Lets only customers with access to the admin area through.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class AuthorizeAdminAttribute : Attribute, IAsyncAuthorizationFilter
    {
        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            var permissionService = context.HttpContext.RequestServices.GetRequiredService<IPermissionService>();
            // A refusal here is a plain 403. nopCommerce's admin filter answers with a
            // ChallengeResult instead.
            if (!await permissionService.AuthorizeAsync(StandardPermissionProvider.AccessAdminPanel))
                context.Result = Nop.Web.Framework.Controllers.BaseController.AccessDenied();
        }
    }
}

namespace Nop.Web.Framework.Components
{
    public abstract class NopViewComponent : ViewComponent
    {
    }
}

namespace Nop.Web.Framework.Infrastructure
{
    public static class PublicWidgetZones
    {
        public const string CheckoutCompletedBottom = "checkout_completed_bottom";
        public const string OrderDetailsPageBottom = "orderdetails_page_bottom";
    }
}

namespace Nop.Web.Framework.Models
{
    public record BaseNopModel
    {
    }
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
    /// <summary>A display name looked up in the locale texts.</summary>
    public class NopResourceDisplayNameAttribute : DisplayNameAttribute
    {
        public NopResourceDisplayNameAttribute(string resourceKey)
        {
            ResourceKey = resourceKey;
        }

        public string ResourceKey { get; }

        public override string DisplayName => EngineContext.Current.Resolve<ILocalizationService>().GetResourceAsync(ResourceKey).Result;
    }
}

namespace Nop.Web.Models.Checkout
{
    public record CheckoutCompletedModel : Nop.Web.Framework.Models.BaseNopModel
    {
        public int OrderId { get; set; }
    }
}

namespace Nop.Web.Models.Order
{
    public record OrderDetailsModel : Nop.Web.Framework.Models.BaseNopModel
    {
        public int Id { get; set; }
    }
}

namespace Nop.Web.Areas.Admin.Models.Common
{
    public enum SystemWarningLevel
    {
        Pass,
        Warning,
        Fail
    }

    public record SystemWarningModel : Nop.Web.Framework.Models.BaseNopModel
    {
        public SystemWarningLevel Level { get; set; }
        public string Text { get; set; }
        public bool DontEncode { get; set; }
    }

    public class SystemWarningCreatedEvent
    {
        public IList<SystemWarningModel> SystemWarnings { get; } = new List<SystemWarningModel>();
    }
}
