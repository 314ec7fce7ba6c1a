// Part of the host program stand-in: its pages, each as small as it can be.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Data;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Events;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Models.Checkout;
using Nop.Web.Models.Order;

namespace Nop.Web
{
    /// <summary>A page of widget zone: the view component of each widget that its plugin names for the zone.</summary>
    public record ZoneModel(string Title, string WidgetZone, object AdditionalData, IList<Type> ViewComponents);

    public static class Page
    {
        public static ContentResult Html(string body) => new() { ContentType = "text/html; charset=utf-8", Content = "<!DOCTYPE html><html><body>" + body + "</body></html>" };

        public static string Encode(object value) => HtmlEncoder.Default.Encode(value?.ToString() ?? "");
    }

    public class HomeController : Controller
    {
        private readonly NopDataStore _data;
        private readonly List<PluginDescriptor> _plugins;

        public HomeController(NopDataStore data, List<PluginDescriptor> plugins)
        {
            _data = data;
            _plugins = plugins;
        }

        [HttpGet("/")]
        public IActionResult Index() => Page.Html(
            "<h1>Sign in as</h1>" + string.Concat(_data.Customers.Select(c => $"<p><a href=\"/login/{c.Id}\">{Page.Encode(c.Email ?? "customer " + c.Id)}</a>{(c.IsAdmin ? " (admin)" : "")}</p>")) +
            "<h1>Orders</h1>" + string.Concat(_data.Orders.Select(o => $"<p>#{o.Id}: <a href=\"/checkout/completed/{o.Id}\">checkout completed</a> <a href=\"/orderdetails/{o.Id}\">order details</a></p>")) +
            "<h1>Admin</h1><p><a href=\"/Admin/Plugin/List\">Plugins</a> <a href=\"/Admin/Common/Warnings\">System warnings</a></p>");

        /// <summary>Sign-in stand-in: the customer with this id is the current one from now on.</summary>
        [HttpGet("login/{customerId:int}")]
        public IActionResult Login(int customerId)
        {
            Response.Cookies.Append(WebWorkContext.CustomerCookieName, customerId.ToString());
            return Redirect("/");
        }

        [HttpGet("checkout/completed/{orderId:int}")]
        public Task<IActionResult> Completed(int orderId) =>
            WidgetZone("Your order is completed", PublicWidgetZones.CheckoutCompletedBottom, new CheckoutCompletedModel { OrderId = orderId });

        [HttpGet("orderdetails/{orderId:int}")]
        public Task<IActionResult> OrderDetails(int orderId) =>
            WidgetZone("Order #" + orderId, PublicWidgetZones.OrderDetailsPageBottom, new OrderDetailsModel { Id = orderId });

        private async Task<IActionResult> WidgetZone(string title, string widgetZone, object additionalData)
        {
            var viewComponents = new List<Type>();
            foreach (var plugin in _plugins)
                if (HttpContext.RequestServices.GetService(plugin.PluginType) is IWidgetPlugin widget && (await widget.GetWidgetZonesAsync()).Contains(widgetZone))
                    viewComponents.Add(widget.GetWidgetViewComponent(widgetZone));
            return View("WidgetZone", new ZoneModel(title, widgetZone, additionalData, viewComponents));
        }
    }

    [Area(AreaNames.Admin)]
    [AuthorizeAdmin]
    public class AdminController : BaseController
    {
        private readonly List<PluginDescriptor> _plugins;
        private readonly IEventPublisher _eventPublisher;
        private readonly IGenericAttributeService _genericAttributeService;
        private readonly IWorkContext _workContext;

        public AdminController(List<PluginDescriptor> plugins, IEventPublisher eventPublisher, IGenericAttributeService genericAttributeService, IWorkContext workContext)
        {
            _plugins = plugins;
            _eventPublisher = eventPublisher;
            _genericAttributeService = genericAttributeService;
            _workContext = workContext;
        }

        [HttpGet("Admin/Plugin/List")]
        public IActionResult Plugins() => Page.Html("<h1>Plugins</h1>" + string.Concat(_plugins.Select(p =>
            $"<p>{Page.Encode(p.FriendlyName)} ({Page.Encode(p.SystemName)} {Page.Encode(p.Version)}) " +
            $"<a href=\"{Page.Encode(((Nop.Services.Plugins.IPlugin)HttpContext.RequestServices.GetService(p.PluginType)).GetConfigurationPageUrl())}\">Configure</a></p>")));

        /// <summary>The store whose settings the admin edits; 0 for all stores.</summary>
        [HttpGet("Admin/Setting/ChangeStoreScopeConfiguration/{storeId:int}")]
        public async Task<IActionResult> StoreScope(int storeId, string returnUrl)
        {
            // Any id is saved, even one that belongs to no store. The host saves only 0 or the id
            // of an existing store.
            await _genericAttributeService.SaveAttributeAsync(await _workContext.GetCurrentCustomerAsync(), WebStoreContext.StoreScopeAttribute, storeId);
            // LocalRedirect throws on a URL that is not local. The host sends such a returnUrl to
            // the admin home page instead.
            return LocalRedirect(string.IsNullOrEmpty(returnUrl) ? "/Admin/Plugin/List" : returnUrl);
        }

        [HttpGet("Admin/Common/Warnings")]
        public async Task<IActionResult> Warnings()
        {
            var warningCreatedEvent = new SystemWarningCreatedEvent();
            await _eventPublisher.PublishAsync(warningCreatedEvent);
            return Page.Html("<h1>System warnings</h1>" + string.Concat(warningCreatedEvent.SystemWarnings.Select(w =>
                $"<p class=\"{w.Level}\">{w.Level}: {(w.DontEncode ? w.Text : Page.Encode(w.Text))}</p>")));
        }
    }
}
