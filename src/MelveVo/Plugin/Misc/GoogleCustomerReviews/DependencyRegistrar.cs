/*
 * Registers TestDataPlugin in Autofac as one shared instance that lasts for the container's
 * lifetime.
 */
using Autofac;
using MelveVo.Plugin.Misc.GoogleCustomerReviews.Logger;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;

namespace MelveVo.Plugin.Misc.GoogleCustomerReviews
{

    public class DependencyRegistrar : IDependencyRegistrar
    {
        public void Register(ContainerBuilder builder, ITypeFinder typeFinder, NopConfig config)
        {
            //產生log用
            builder.RegisterType<TestDataPlugin>().As<TestDataPlugin>().SingleInstance();
        }
        /// <summary>
        /// The engine sorts registrars by Order, so this one runs after any with a value below 10.
        /// </summary>
        public int Order { get { return 10; } }
    }
}
