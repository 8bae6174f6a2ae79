// Stand-in for Unity's interception extension, which no registry serves.
global using Unity;
using System;
using System.Linq;
using System.Reflection;
using Unity.Builder;
using Unity.Extension;
using Unity.Strategies;

namespace Microsoft.Practices.Unity.InterceptionExtension
{
    public class Interception : UnityContainerExtension
    {
        System.Collections.Generic.Dictionary<Type, InterfaceInterceptor> interceptors = new();

        protected override void Initialize() => Context.Strategies.Add(new Strategy(this), UnityBuildStage.PostInitialization);

        public void SetInterceptorFor<T>(InterfaceInterceptor interceptor) => interceptors[typeof(T)] = interceptor;

        class Strategy(Interception owner) : BuilderStrategy
        {
            public override void PostBuildUp(ref BuilderContext context)
            {
                if (owner.interceptors.TryGetValue(context.RegistrationType, out var interceptor))
                    context.Existing = interceptor.CreateProxy(context.RegistrationType, context.Existing, owner.Container);
            }
        }
    }

    public class InterfaceInterceptor : DispatchProxy
    {
        object target;
        ICallHandler[] handlers;

        public object CreateProxy(Type type, object target, IUnityContainer container)
        {
            var proxy = (InterfaceInterceptor)Create(type, GetType());
            proxy.target = target;
            // Handlers here come only from HandlerAttribute on the registered type, kept in
            // reflection order, whereas Unity's interception also reads method-level attributes
            // and policy rules and orders handlers by their Order value.
            proxy.handlers = type.GetCustomAttributes<HandlerAttribute>().Select(a => a.CreateHandler(container)).ToArray();
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args) => Run(method, args, 0);

        object Run(MethodInfo method, object[] args, int i) =>
            i < handlers.Length ? handlers[i].Invoke(method, () => Run(method, args, i + 1)) : method.Invoke(target, args);
    }

    public abstract class HandlerAttribute : Attribute
    {
        public abstract ICallHandler CreateHandler(IUnityContainer container);
    }

    public interface ICallHandler
    {
        object Invoke(MethodInfo method, Func<object> next);
    }
}
