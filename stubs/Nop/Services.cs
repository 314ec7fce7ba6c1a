// Stand-in of the shop host's services (Nop.Services): the interfaces and members that the plugin
// calls, each doing its work on the in-memory database. Not the host's own code.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Common;
using Nop.Services.Directory;
using Nop.Services.Orders;
using Nop.Services.Stores;

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
        Task<ISettings> LoadSettingAsync(Type type, int storeId = 0);
        Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new();
        Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new();
        Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new();
        Task SetSettingAsync<T>(string key, T value, int storeId = 0, bool clearCache = true);
        Task ClearCacheAsync();
    }

    /// <summary>
    /// Stores each property of a settings class under the key "typename.property" (lower case) per store;
    /// a store without its own value falls back to store 0.
    /// </summary>
    public class SettingService : ISettingService
    {
        private readonly NopDataStore _data;

        public SettingService(NopDataStore data)
        {
            _data = data;
        }

        private static string Key(Type type, string propertyName) => (type.Name + "." + propertyName).ToLowerInvariant();

        private static string Key<T, TPropType>(Expression<Func<T, TPropType>> keySelector) => Key(typeof(T), ((MemberExpression)keySelector.Body).Member.Name);

        private Setting Find(string key, int storeId) => _data.Settings.FirstOrDefault(s => s.Name == key && s.StoreId == storeId);

        public async Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new() => (T)await LoadSettingAsync(typeof(T), storeId);

        public Task<ISettings> LoadSettingAsync(Type type, int storeId = 0)
        {
            var settings = (ISettings)Activator.CreateInstance(type);
            foreach (var property in type.GetProperties().Where(p => p.CanWrite))
            {
                var key = Key(type, property.Name);
                var setting = Find(key, storeId) ?? (storeId > 0 ? Find(key, 0) : null);
                if (setting != null)
                    property.SetValue(settings, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(setting.Value));
            }
            return Task.FromResult(settings);
        }

        public async Task SaveSettingAsync<T>(T settings, int storeId = 0) where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead))
                await SetSettingAsync(Key(typeof(T), property.Name), property.GetValue(settings), storeId);
        }

        public Task SaveSettingAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0, bool clearCache = true) where T : ISettings, new() =>
            SetSettingAsync(Key(keySelector), keySelector.Compile()(settings), storeId);

        public async Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new()
        {
            if (overrideForStore || storeId == 0)
                await SaveSettingAsync(settings, keySelector, storeId);
            else
            {
                var key = Key(keySelector);
                _data.Settings.RemoveAll(s => s.Name == key && s.StoreId == storeId);
            }
        }

        public Task<bool> SettingExistsAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, int storeId = 0) where T : ISettings, new() =>
            Task.FromResult(Find(Key(keySelector), storeId) != null);

        public Task SetSettingAsync<T>(string key, T value, int storeId = 0, bool clearCache = true)
        {
            var text = value == null ? "" : TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
            key = key.ToLowerInvariant();
            var setting = Find(key, storeId);
            if (setting == null)
                _data.Settings.Add(new Setting { Name = key, Value = text, StoreId = storeId });
            else
                setting.Value = text;
            return Task.CompletedTask;
        }

        /// <summary>Nothing is cached: every load reads the stored values.</summary>
        public Task ClearCacheAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        Task<string> GetResourceAsync(string resourceKey);
        Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null);
    }

    /// <summary>One language; a key with no text gives the key back.</summary>
    public class LocalizationService : ILocalizationService
    {
        private readonly NopDataStore _data;

        public LocalizationService(NopDataStore data)
        {
            _data = data;
        }

        public Task<string> GetResourceAsync(string resourceKey) =>
            Task.FromResult(_data.LocaleResources.TryGetValue(resourceKey, out var value) ? value : resourceKey);

        public Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null)
        {
            // languageId is ignored and the texts go to the single language here. The host writes
            // them to the given language, or to every language when it is null.
            foreach (var resource in resources)
                _data.LocaleResources[resource.Key] = resource.Value;
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Messages
{
    public enum NotifyType
    {
        Success,
        Error
    }

    public record NotifyData(NotifyType Type, string Message);

    public interface INotificationService
    {
        void SuccessNotification(string message, bool persistForTheNextRequest = true);
        void ErrorNotification(string message, bool persistForTheNextRequest = true);
    }

    /// <summary>Keeps the notifications for the page that the current request renders.</summary>
    public class NotificationService : INotificationService
    {
        public List<NotifyData> Notifications { get; } = new();

        public void SuccessNotification(string message, bool persistForTheNextRequest = true) => Notifications.Add(new NotifyData(NotifyType.Success, message));
        public void ErrorNotification(string message, bool persistForTheNextRequest = true) => Notifications.Add(new NotifyData(NotifyType.Error, message));
    }
}

namespace Nop.Services.Security
{
    public static class StandardPermissionProvider
    {
        public const string AccessAdminPanel = "AccessAdminPanel";
        public const string ManageSettings = "ManageSettings";
    }

    public interface IPermissionService
    {
        Task<bool> AuthorizeAsync(string permission);
    }

    /// <summary>Grants every permission to admin customers and none to the others.</summary>
    public class PermissionService : IPermissionService
    {
        private readonly IWorkContext _workContext;

        public PermissionService(IWorkContext workContext)
        {
            _workContext = workContext;
        }

        public async Task<bool> AuthorizeAsync(string permission) => (await _workContext.GetCurrentCustomerAsync()).IsAdmin;
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        Task ErrorAsync(string message, Exception exception = null);
    }

    public class DefaultLogger : ILogger
    {
        private readonly NopDataStore _data;

        public DefaultLogger(NopDataStore data)
        {
            _data = data;
        }

        public Task ErrorAsync(string message, Exception exception = null)
        {
            // The exception is dropped and only the message is kept. The host's logger also stores
            // the exception's text.
            _data.Log.Add(message);
            return Task.CompletedTask;
        }
    }
}

namespace Nop.Services.Events
{
    public interface IConsumer<T>
    {
        Task HandleEventAsync(T eventMessage);
    }

    public interface IEventPublisher
    {
        Task PublishAsync<TEvent>(TEvent @event);
    }

    /// <summary>Hands the event to every registered consumer of its type.</summary>
    public class EventPublisher : IEventPublisher
    {
        private readonly IServiceProvider _serviceProvider;

        public EventPublisher(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public async Task PublishAsync<TEvent>(TEvent @event)
        {
            // A consumer that throws stops the loop, and the exception reaches the caller of
            // PublishAsync. The host's publisher logs it and goes on with the next consumer.
            foreach (var consumer in _serviceProvider.GetServices<IConsumer<TEvent>>())
                await consumer.HandleEventAsync(@event);
        }
    }
}

namespace Nop.Services.Stores
{
    public interface IStoreService
    {
        Task<IList<Store>> GetAllStoresAsync();
    }
}

namespace Nop.Services.Orders
{
    public interface IOrderService
    {
        Task<Order> GetOrderByIdAsync(int orderId);
        Task<IList<OrderItem>> GetOrderItemsAsync(int orderId);
    }
}

namespace Nop.Services.Catalog
{
    public interface IProductService
    {
        Task<Product> GetProductByIdAsync(int productId);
    }
}

namespace Nop.Services.Directory
{
    public interface ICountryService
    {
        Task<Country> GetCountryByIdAsync(int countryId);
    }
}

namespace Nop.Services.Common
{
    public interface IAddressService
    {
        Task<Address> GetAddressByIdAsync(int addressId);
    }

    public interface IGenericAttributeService
    {
        Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0);
        Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default);
    }

    /// <summary>Values of an entity kept under a key, per store.</summary>
    public class GenericAttributeService : IGenericAttributeService
    {
        private readonly NopDataStore _data;

        public GenericAttributeService(NopDataStore data)
        {
            _data = data;
        }

        private GenericAttribute Find(BaseEntity entity, string key, int storeId) => _data.GenericAttributes.FirstOrDefault(a =>
            a.KeyGroup == entity.GetType().Name && a.EntityId == entity.Id && a.Key == key && a.StoreId == storeId);

        public Task SaveAttributeAsync<TPropType>(BaseEntity entity, string key, TPropType value, int storeId = 0)
        {
            var attribute = Find(entity, key, storeId);
            if (attribute == null)
                _data.GenericAttributes.Add(attribute = new GenericAttribute { KeyGroup = entity.GetType().Name, EntityId = entity.Id, Key = key, StoreId = storeId });
            // A null or empty value is stored as an empty text. The host's service deletes the
            // attribute instead.
            attribute.Value = TypeDescriptor.GetConverter(typeof(TPropType)).ConvertToInvariantString(value);
            return Task.CompletedTask;
        }

        public Task<TPropType> GetAttributeAsync<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default)
        {
            var attribute = Find(entity, key, storeId);
            return Task.FromResult(attribute == null ? defaultValue : (TPropType)TypeDescriptor.GetConverter(typeof(TPropType)).ConvertFromInvariantString(attribute.Value));
        }
    }
}

namespace Nop.Services
{
    /// <summary>Looks up the stores, orders, products, addresses and countries of the in-memory database.</summary>
    public class EntityService : IStoreService, IOrderService, IProductService, IAddressService, ICountryService
    {
        private readonly NopDataStore _data;

        public EntityService(NopDataStore data)
        {
            _data = data;
        }

        public Task<IList<Store>> GetAllStoresAsync() => Task.FromResult<IList<Store>>(_data.Stores.ToList());
        public Task<Order> GetOrderByIdAsync(int orderId) => Task.FromResult(_data.Orders.FirstOrDefault(o => o.Id == orderId));
        public Task<IList<OrderItem>> GetOrderItemsAsync(int orderId) => Task.FromResult<IList<OrderItem>>(_data.OrderItems.Where(i => i.OrderId == orderId).ToList());
        public Task<Product> GetProductByIdAsync(int productId) => Task.FromResult(_data.Products.FirstOrDefault(p => p.Id == productId));
        public Task<Address> GetAddressByIdAsync(int addressId) => Task.FromResult(_data.Addresses.FirstOrDefault(a => a.Id == addressId));
        public Task<Country> GetCountryByIdAsync(int countryId) => Task.FromResult(_data.Countries.FirstOrDefault(c => c.Id == countryId));
    }
}

namespace Nop.Services.Plugins
{
    public interface IPlugin
    {
        string GetConfigurationPageUrl();
        Task InstallAsync();
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual string GetConfigurationPageUrl() => null;
        public virtual Task InstallAsync() => Task.CompletedTask;
    }
}

namespace Nop.Services.Cms
{
    public interface IWidgetPlugin : Nop.Services.Plugins.IPlugin
    {
        Task<IList<string>> GetWidgetZonesAsync();
        Type GetWidgetViewComponent(string widgetZone);
    }
}
