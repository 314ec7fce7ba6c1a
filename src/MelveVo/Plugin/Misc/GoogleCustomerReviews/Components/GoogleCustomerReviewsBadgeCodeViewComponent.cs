/*
 * Builds the data for a Google Customer Reviews widget from the plugin settings and the current
 * customer's order, and renders it through the PublicInfo view. InvokeAsync first checks that the
 * customer has an email and a resolvable shipping country. It then takes the order id from the
 * widget zone's model and, for a live order, adds the email, country code, estimated delivery date
 * and a product GTIN. Those values are substituted into the configured ProductReviewsCode
 * template. After that the customer is flagged with a generic attribute, and any exception is
 * logged through ZENDATRALogger and yields empty content.
 */
#region Various usings

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelveVo.Plugin.Misc.GoogleCustomerReviews.Logger;
using MelveVo.Plugin.Misc.GoogleCustomerReviews.Models;
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Directory;
using Nop.Services.Orders;
using Nop.Web.Framework.Components;
using Nop.Web.Framework.Infrastructure;
using Nop.Web.Models.Checkout;
using Nop.Web.Models.Order;

#endregion

namespace MelveVo.Plugin.Misc.GoogleCustomerReviews.Components;

[ViewComponent(Name = "GoogleCustomerReviewsBadgeCode")]
public class GoogleCustomerReviewsBadgeCodeViewComponent : NopViewComponent
{
    /// <summary>
    /// Generic attribute key set to true on the customer after every invocation that reaches the
    /// final view, including those where no live order was found.
    /// </summary>
    protected const string ORDER_ALREADY_PROCESSED_ATTRIBUTE_NAME = "GoogleCustomerReviews.OrderAlreadyProcessed";
    private readonly IOrderService _orderService;
    private readonly IProductService _productService;
    private readonly IAddressService _addressService;
    private readonly ICountryService _countryService;
    private readonly IGenericAttributeService _genericAttributeService;
    private readonly IStoreContext _storeContext;
    private readonly IWorkContext _workContext;
    private readonly GoogleCustomerReviewsSettings _googleCustomerReviewsSettings;
    private readonly ZENDATRALogger _logger;
    /// <summary>
    /// Instance flag recording whether any order item produced a log entry; it is reset before the
    /// item loop and read once after it.
    /// </summary>
    private bool _logging;

    public GoogleCustomerReviewsBadgeCodeViewComponent(IOrderService orderService,
        IProductService productService,
        IAddressService addressService,
        ICountryService countryService,
        IGenericAttributeService genericAttributeService,
        IStoreContext storeContext,
        IWorkContext workContext,
        GoogleCustomerReviewsSettings googleCustomerReviewsSettings)
    {
        _orderService = orderService;
        _productService = productService;
        _addressService = addressService;
        _countryService = countryService;
        _genericAttributeService = genericAttributeService;
        _storeContext = storeContext;
        _workContext = workContext;
        _googleCustomerReviewsSettings = googleCustomerReviewsSettings;
        // The logger takes the settings' showDebugInfo flag at construction, so that flag is read
        // only once for each component instance.
        _logger = new ZENDATRALogger(googleCustomerReviewsSettings.showDebugInfo);
    }

    public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
    {
        try
        {
            // GTIN-13 is a 13-digit number. 99 in the 12th and 13th digit indicates unknown country and unknown manufacturer.
            var gtin = "9999999999999";
            var store = await _storeContext.GetCurrentStoreAsync();
            var customer = await _workContext.GetCurrentCustomerAsync();
                
            // Every condition short-circuits to the view with a null model: a blank email, no
            // shipping address id, an address that cannot be found, or a country that cannot be
            // found. A null CountryId is looked up as id 0, and the pattern binds shippingAddress
            // and country for later use.
            if (string.IsNullOrWhiteSpace(customer.Email) 
                || !customer.ShippingAddressId.HasValue
                ||  await this._addressService.GetAddressByIdAsync(customer.ShippingAddressId.Value) is not { } shippingAddress
                ||  await this._countryService.GetCountryByIdAsync(shippingAddress.CountryId ?? 0) is not { } country)
                return View<BadgeCodeModel>("~/Plugins/MelveVo.Tracker/Views/PublicInfo.cshtml", null);

            // EnabledOptInModuleCode is true only when ProductReviewsCode is blank or whitespace,
            // so having a template turns the opt-in module flag off.
            var model = new BadgeCodeModel
            {
                BadgePosition = _googleCustomerReviewsSettings.BadgePosition.ToString(),
                DisplayBadge = _googleCustomerReviewsSettings.DisplayBadge,
                MerchantCenterID = _googleCustomerReviewsSettings.MerchantCenterID,
                LanguageCode = _googleCustomerReviewsSettings.LanguageCode,
                OptInStyle = _googleCustomerReviewsSettings.OptInStyle.ToString(),
                ProductReviewsCode = _googleCustomerReviewsSettings.ProductReviewsCode,
                EnabledOptInModuleCode = string.IsNullOrWhiteSpace(_googleCustomerReviewsSettings.ProductReviewsCode),
            };

            #region Order Data

            // The order id comes from the widget zone's model: CheckoutCompletedModel.OrderId on
            // checkout completion and OrderDetailsModel.Id on the order details page. In any other
            // zone, OrderId keeps whatever value the model already holds. The casts throw if
            // additionalData is not the expected type, which lands in the catch block.
            if (widgetZone == PublicWidgetZones.CheckoutCompletedBottom)
            {
                var checkoutCompletedModel = (CheckoutCompletedModel)additionalData;
                model.OrderId = checkoutCompletedModel.OrderId;
            }
            else if (widgetZone == PublicWidgetZones.OrderDetailsPageBottom)
            {
                var orderDetailsModel = (OrderDetailsModel)additionalData;
                model.OrderId = orderDetailsModel.Id;
            }

            var order = await _orderService.GetOrderByIdAsync(model.OrderId);
            // Order fields are filled in, and placeholders substituted, only when an order was
            // returned and is not marked deleted.
            if (order is { Deleted: false })
            {
                model.CustomerEmail = customer.Email;
                model.CountryCode = country.TwoLetterIsoCode;

                #endregion

                #region Estimated Delivery Date

                // The design document specifies "Shortest, longest or average
                // shipping time in ISO 8601 date format (for example
                // '2019-07-20'. Optional. Used to replace default value in
                // badge).

                if (!order.PickupInStore)
                {
                    // Adds the configured day offset to the order creation time. For example, an
                    // offset of 3 on an order created on day D gives D plus three days, written as
                    // yyyy-MM-dd in the invariant culture. Pickup orders leave
                    // EstimatedDeliveryDate unset.
                    model.EstimatedDeliveryDate = order.CreatedOnUtc.AddDays(_googleCustomerReviewsSettings.EstimateDeliveryDateOffset).ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
                }

                #endregion

                #region Products (GTIN)

                if (_googleCustomerReviewsSettings.EnabledGoogleProductReviews)
                {
                    // Reset here because the flag is a field; without the reset, an earlier call
                    // on the same instance could trigger the summary log.
                    _logging = false;
                    //order gtin
                    var orderItems = await _orderService.GetOrderItemsAsync(order.Id);
                    // gtin is reassigned for each product whose GTIN has an accepted length, so
                    // the value used in the template comes from the last such item. Items that
                    // fail keep the previous value, or the default when none succeeded.
                    foreach (var orderItem in orderItems)
                    {
                        var product = await _productService.GetProductByIdAsync(orderItem.ProductId);

                        if (product != null)
                        {
                            //// (i) GTIN
                            var allowedGtinValues = new List<string> {
                                    "Global Trade Item Number",
                                    "GTIN",
                                    "UPC",
                                    "EAN",
                                    "JAN",
                                    "ISBN",
                            };

                            // Length is checked on the trimmed value, and the trimmed Gtin is what
                            // gets stored. A null Gtin gives a null length and falls to default.
                            switch (product.Gtin?.Trim().Length)
                            {
                                // Lengths of 8, 13 and 14 characters are accepted unchanged; only
                                // the length is tested, not whether the characters are digits.
                                case 8:
                                case 13:
                                case 14:
                                    {
                                        gtin = product.Gtin.Trim();
                                        break;
                                    }
                                // A 12-digit UPC becomes 13 digits with one leading zero, e.g.
                                // "012345678905" becomes "0012345678905".
                                case 12:
                                    {
                                        gtin = Get0GTIN(product.Gtin.Trim());
                                        break;
                                    }
                                default:
                                    // The message uses the product's name after the "#" and adds
                                    // an entry for each item whose GTIN is null or has an
                                    // unsupported length.
                                    await _logger.LogMessageAsync("Invalid GTIN value for product #" + product.Name +
                                                     " for Google Customer Reviews Public Code for order #" +
                                                     order.Id);
                                    _logging = true;
                                    break;
                            }

                            //product can be also defined by SKU, MPN, or brand/title
                            //we use only GTIN for now
                            //in order to use other parameters, you can find packages
                            //that supports other parameters here: https://support.google.com/merchants/answer/160161
                        }
                        else
                        {
                            // A missing product is logged and flagged but leaves gtin unchanged.
                            await _logger.LogMessageAsync("No product for Google Customer Reviews Public Code for order #" + order.Id);
                            _logging = true;
                        }
                    }

                    // When at least one item was logged, one summary follows with the customer id,
                    // creation time, order id, email and item count. The time uses a 12-hour clock
                    // with an AM/PM marker.
                    if (_logging)
                    {
                        var log = new System.Text.StringBuilder();
                        log.Append("Call Visitor ID: " + order.CustomerId + Environment.NewLine);
                        log.AppendLine("Time: " + order.CreatedOnUtc.ToString("dd/MM/yyyy hh:mm tt"));
                        log.AppendLine("Order ID: " + order.Id);
                        log.AppendLine("Email ID: " + model.CustomerEmail);
                        log.AppendLine("No of Products in Order: " + orderItems.Count);

                        await _logger.LogMessageAsync(log.ToString());
                    }
                }

                // Each [PLACEHOLDER] in the template is replaced by a plain string substitution.
                // The total is written with two decimals and a point separator, for example 1234.5
                // becomes "1234.50". An unset EstimatedDeliveryDate removes the
                // [ESTIMATED_SHIPPING_DATE] placeholder.
                model.ProductReviewsCode = _googleCustomerReviewsSettings.ProductReviewsCode
                    .Replace("[GTIN]", gtin)
                    .Replace("[ID]", model.CustomerEmail)
                    //replace variables with actual values
                    .Replace("[COUNTRY_CODE]", model.CountryCode)
                    .Replace("[TOTAL_PRICE]", order.OrderTotal.ToString("0.00", System.Globalization.NumberFormatInfo.InvariantInfo))
                    .Replace("[ORDER_NO]", order.Id.ToString())
                    .Replace("[ESTIMATED_SHIPPING_DATE]", model.EstimatedDeliveryDate);
                #endregion
            }

            // Runs whether or not a live order was found, as long as the early return above was
            // not taken.
            await _genericAttributeService.SaveAttributeAsync(customer, ORDER_ALREADY_PROCESSED_ATTRIBUTE_NAME, true);

            return View("~/Plugins/MelveVo.Tracker/Views/PublicInfo.cshtml", model);
        }
        catch (Exception ex)
        {
            await LogExceptionAsync(ex.Message);
            // The exception's message is logged, and the empty content makes the widget render
            // nothing instead of failing the page.
            return Content("");
        }
    }

    private async Task LogExceptionAsync(string message)
    {
        // Only the message text is passed on; the stack trace and exception type are not logged.
        await _logger.LogMessageAsync(message);
    }



    /// <summary>
    /// When needed, prepend single 0 to 12-Digit to make an UPC (12-Digit) a JAN/EAN (13-Digit).
    /// </summary>
    private string Get0GTIN(string gtin)
    {
        return $"0{gtin}";
    }
}
