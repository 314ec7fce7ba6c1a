// Stand-in of the shop host program: starts ASP.NET Core MVC with Autofac, loads the plugins of
// Plugins/, installs them on an in-memory database filled from a seed file (--seed PATH, by default
// seed.json here), and serves the few pages that the plugins' jobs need. Not the host's own code.
using System;
using System.IO;
using System.Linq;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Data;
using Nop.Services;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Messages;
using Nop.Services.Plugins;
using Nop.Services.Security;
using Nop.Web;
using Nop.Web.Framework;

var builder = WebApplication.CreateBuilder(args);
var data = NopDataStore.Load(builder.Configuration["seed"] ?? Path.Combine(builder.Environment.ContentRootPath, "seed.json"));
var seedSettings = data.Settings.ToList();
data.Settings.Clear();
var plugins = PluginDescriptor.LoadAll(Path.Combine(builder.Environment.ContentRootPath, "Plugins"));
var typeFinder = new AppDomainTypeFinder();

var mvc = builder.Services.AddControllersWithViews().AddRazorRuntimeCompilation();
foreach (var plugin in plugins)
    mvc.AddApplicationPart(plugin.Assembly);
builder.Services.AddHttpContextAccessor();
foreach (var settingsType in typeFinder.FindClassesOfType(typeof(ISettings)))
    builder.Services.AddScoped(settingsType, services => services.GetRequiredService<ISettingService>()
        .LoadSettingAsync(settingsType, services.GetRequiredService<Nop.Core.IStoreContext>().GetCurrentStoreAsync().Result.Id).Result);

builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());
builder.Host.ConfigureContainer<ContainerBuilder>(container =>
{
    container.RegisterInstance(data);
    container.RegisterInstance(plugins);
    container.RegisterType<NopFileProvider>().As<INopFileProvider>().SingleInstance();
    container.RegisterType<SettingService>().As<ISettingService>().SingleInstance();
    container.RegisterType<LocalizationService>().As<ILocalizationService>().SingleInstance();
    container.RegisterType<GenericAttributeService>().As<IGenericAttributeService>().SingleInstance();
    container.RegisterType<EntityService>().AsImplementedInterfaces().SingleInstance();
    container.RegisterType<DefaultLogger>().As<ILogger>().SingleInstance();
    container.RegisterType<WebWorkContext>().As<Nop.Core.IWorkContext>().InstancePerLifetimeScope();
    container.RegisterType<WebStoreContext>().As<Nop.Core.IStoreContext>().InstancePerLifetimeScope();
    container.RegisterType<PermissionService>().As<IPermissionService>().InstancePerLifetimeScope();
    container.RegisterType<NotificationService>().AsSelf().As<INotificationService>().InstancePerLifetimeScope();
    container.RegisterType<EventPublisher>().As<IEventPublisher>().InstancePerLifetimeScope();
    foreach (var consumerType in typeFinder.FindClassesOfType(typeof(IConsumer<>)))
        container.RegisterType(consumerType).AsImplementedInterfaces().InstancePerLifetimeScope();
    foreach (var plugin in plugins)
        container.RegisterType(plugin.PluginType).AsSelf().InstancePerLifetimeScope();
    foreach (var registrar in typeFinder.FindClassesOfType(typeof(IDependencyRegistrar))
        .Select(type => (IDependencyRegistrar)Activator.CreateInstance(type)).OrderBy(registrar => registrar.Order))
        registrar.Register(container, typeFinder, new NopConfig());
});

var app = builder.Build();
EngineContext.Current = new NopEngine(app.Services);

// Install the plugins, then lay the seed's settings over their defaults.
using (var scope = app.Services.CreateScope())
{
    foreach (var plugin in plugins)
        await ((IPlugin)scope.ServiceProvider.GetRequiredService(plugin.PluginType)).InstallAsync();
    foreach (var setting in seedSettings)
        await scope.ServiceProvider.GetRequiredService<ISettingService>().SetSettingAsync(setting.Name, setting.Value, setting.StoreId);
}

app.MapControllerRoute("areas", "{area:exists}/{controller}/{action=Index}/{id?}");
app.MapControllers();
app.Run();

public partial class Program
{
}
