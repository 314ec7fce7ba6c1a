// Stand-in of the shop host's core API (Nop.Core, Nop.Data): the entities, the configuration and
// infrastructure types that the plugin calls, on a database kept in memory. Not the host's own code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Configuration;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Stores;

namespace Nop.Core
{
    public abstract class BaseEntity
    {
        public int Id { get; set; }
    }

    public interface IStoreContext
    {
        Task<Store> GetCurrentStoreAsync();
        Task<int> GetActiveStoreScopeConfigurationAsync();
    }

    public interface IWorkContext
    {
        Task<Customer> GetCurrentCustomerAsync();
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    public class Customer : BaseEntity
    {
        public string Email { get; set; }
        public int? ShippingAddressId { get; set; }
        /// <summary>Stands in for the host's customer roles: an admin may manage the settings.</summary>
        public bool IsAdmin { get; set; }
    }
}

namespace Nop.Core.Domain.Common
{
    public class Address : BaseEntity
    {
        public int? CountryId { get; set; }
    }

    public class GenericAttribute : BaseEntity
    {
        public int EntityId { get; set; }
        public string KeyGroup { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Directory
{
    public class Country : BaseEntity
    {
        public string Name { get; set; }
        public string TwoLetterIsoCode { get; set; }
    }
}

namespace Nop.Core.Domain.Catalog
{
    public class Product : BaseEntity
    {
        public string Name { get; set; }
        public string Gtin { get; set; }
    }
}

namespace Nop.Core.Domain.Orders
{
    public class Order : BaseEntity
    {
        public int CustomerId { get; set; }
        public decimal OrderTotal { get; set; }
        public DateTime CreatedOnUtc { get; set; }
        public bool PickupInStore { get; set; }
        public bool Deleted { get; set; }
    }

    public class OrderItem : BaseEntity
    {
        public int OrderId { get; set; }
        public int ProductId { get; set; }
    }
}

namespace Nop.Core.Domain.Configuration
{
    public class Setting : BaseEntity
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Configuration
{
    public interface ISettings
    {
    }

    public class NopConfig
    {
    }
}

namespace Nop.Core.Infrastructure
{
    public interface INopFileProvider
    {
        string MapPath(string path);
        bool FileExists(string filePath);
        long FileLength(string path);
        void DeleteFile(string filePath);
        void CreateDirectory(string path);
        Task<byte[]> ReadAllBytesAsync(string filePath);
    }

    /// <summary>Maps "~/" to the host's content root.</summary>
    public class NopFileProvider : INopFileProvider
    {
        private readonly string _root;

        public NopFileProvider(IWebHostEnvironment environment)
        {
            _root = environment.ContentRootPath;
        }

        public string MapPath(string path) => Path.Combine(_root, path.Replace("~/", "").TrimStart('/'));
        public bool FileExists(string filePath) => File.Exists(filePath);
        public long FileLength(string path) => File.Exists(path) ? new FileInfo(path).Length : -1;
        public void DeleteFile(string filePath) => File.Delete(filePath);
        public void CreateDirectory(string path) => Directory.CreateDirectory(path);
        public Task<byte[]> ReadAllBytesAsync(string filePath) => File.ReadAllBytesAsync(filePath);
    }

    public interface ITypeFinder
    {
        IEnumerable<Type> FindClassesOfType(Type assignTypeFrom);
    }

    /// <summary>Finds the classes of the loaded assemblies that are built on the host's API.</summary>
    public class AppDomainTypeFinder : ITypeFinder
    {
        public IEnumerable<Type> FindClassesOfType(Type assignTypeFrom) => AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => a.GetName().Name == "Nop" || a.GetReferencedAssemblies().Any(r => r.Name == "Nop"))
            .SelectMany(a => a.GetTypes())
            .Where(t => t.IsClass && !t.IsAbstract && (assignTypeFrom.IsAssignableFrom(t) || assignTypeFrom.IsGenericTypeDefinition
                && t.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == assignTypeFrom)));
    }

    /// <summary>Resolves from the current request's services, or from the root ones outside a request.</summary>
    public class NopEngine
    {
        private readonly IServiceProvider _serviceProvider;

        public NopEngine(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public T Resolve<T>() where T : class
        {
            var services = _serviceProvider.GetService<IHttpContextAccessor>()?.HttpContext?.RequestServices ?? _serviceProvider;
            return services.GetService<T>();
        }
    }

    public static class EngineContext
    {
        public static NopEngine Current { get; set; }
    }
}

namespace Nop.Core.Infrastructure.DependencyManagement
{
    public interface IDependencyRegistrar
    {
        void Register(Autofac.ContainerBuilder builder, ITypeFinder typeFinder, Nop.Core.Configuration.NopConfig config);
        int Order { get; }
    }
}

namespace Nop.Data
{
    /// <summary>The host's database, kept in memory and filled from a seed file (JSON, one list a table).</summary>
    public class NopDataStore
    {
        public List<Store> Stores { get; set; } = new();
        public List<Customer> Customers { get; set; } = new();
        public List<Address> Addresses { get; set; } = new();
        public List<Country> Countries { get; set; } = new();
        public List<Product> Products { get; set; } = new();
        public List<Order> Orders { get; set; } = new();
        public List<OrderItem> OrderItems { get; set; } = new();
        public List<Setting> Settings { get; set; } = new();
        public Dictionary<string, string> LocaleResources { get; set; } = new();
        public List<GenericAttribute> GenericAttributes { get; set; } = new();
        public List<string> Log { get; set; } = new();

        public static NopDataStore Load(string path) =>
            JsonSerializer.Deserialize<NopDataStore>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
    }
}
