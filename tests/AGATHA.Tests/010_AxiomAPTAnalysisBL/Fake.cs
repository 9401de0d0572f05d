using System;
using System.Collections.Concurrent;
using System.Reflection;

namespace AGATHA.Tests.AxiomAPTAnalysisBLTests
{
    /// <summary>
    /// Test double for the interfaces the analysis code is handed (workflow, analysis result,
    /// configuration): properties keep what is set; a method returns the value (or calls the
    /// delegate) stored under its name.
    /// </summary>
    public class Fake<T> : DispatchProxy where T : class
    {
        public ConcurrentDictionary<string, object> Values = new ConcurrentDictionary<string, object>();

        public static T Create(out Fake<T> fake)
        {
            T proxy = DispatchProxy.Create<T, Fake<T>>();
            fake = (Fake<T>)(object)proxy;
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name.StartsWith("set_"))
            {
                Values[method.Name.Substring(4)] = args[0];
                return null;
            }
            string key = method.Name.StartsWith("get_") ? method.Name.Substring(4) : method.Name;
            if (Values.TryGetValue(key, out object value))
                return value is Delegate d ? d.DynamicInvoke(args) : value;
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}
