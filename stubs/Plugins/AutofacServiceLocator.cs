// Stands in for Autofac.Extras.CommonServiceLocator: the common service locator over an Autofac
// container (CommonServiceLocator 2.0.5's ServiceLocatorImplBase), resolving through Autofac.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autofac;

namespace Autofac.Extras.CommonServiceLocator
{
    public class AutofacServiceLocator : global::CommonServiceLocator.ServiceLocatorImplBase
    {
        readonly IComponentContext container;

        public AutofacServiceLocator(IComponentContext container) { this.container = container ?? throw new ArgumentNullException(nameof(container)); }

        protected override object DoGetInstance(Type serviceType, string key) =>
            key == null ? container.Resolve(serviceType) : container.ResolveNamed(key, serviceType);

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) =>
            ((IEnumerable)container.Resolve(typeof(IEnumerable<>).MakeGenericType(serviceType))).Cast<object>();
    }
}
