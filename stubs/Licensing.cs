// Stand-in for the instrument host framework: its licence service. It always refuses: every
// licence state it gives reports every option as not licensed, and nothing changes that.
using System;
using System.Collections.Generic;
using Agilent.SA.LogicalLicenseInterfaces;

namespace Agilent.SA.LogicalLicenseInterfaces
{
    public interface ILicenseState<T>
    {
        bool IsLicensed(T item);
    }

    public interface ILogicalLicenseHandler
    {
        void Subscribe(string feature, EventHandler handler);
        void UnSubscribe(string feature, EventHandler handler);
    }

    /// <summary>The licence state of a feature that has no licence.</summary>
    public class UnlicensedState<T> : ILicenseState<T>
    {
        public bool IsLicensed(T item)
        {
            return false;
        }
    }

    /// <summary>
    /// Keeps the subscribers of each feature; with no licence to install, the licence of a
    /// feature never changes, so they are never called.
    /// </summary>
    public class LicenseHandler : ILogicalLicenseHandler
    {
        readonly Dictionary<string, EventHandler> _subscribers = new Dictionary<string, EventHandler>();

        public void Subscribe(string feature, EventHandler handler)
        {
            EventHandler h;
            _subscribers.TryGetValue(feature, out h);
            _subscribers[feature] = h + handler;
        }

        public void UnSubscribe(string feature, EventHandler handler)
        {
            EventHandler h;
            if (_subscribers.TryGetValue(feature, out h))
                _subscribers[feature] = h - handler;
        }
    }
}

namespace Agilent.SA.LicenseHandlerInterfaces
{
    public static class LicenseHandlerHelper
    {
        static readonly LicenseHandler _handler = new LicenseHandler();

        public static ILogicalLicenseHandler GetLicenseHandler()
        {
            return _handler;
        }
    }
}

namespace Agilent.SA.Utils
{
    public static class LicenseUtil
    {
        /// <summary>
        /// Gives the licence property of a feature. A licence state (ILicenseState&lt;X&gt;) is
        /// always the unlicensed one; any other property is not to be had.
        /// </summary>
        public static bool TryGetLicenseProperty<T>(string feature, out T property, bool flag)
        {
            property = default(T);
            Type t = typeof(T);
            if (!t.IsGenericType || t.GetGenericTypeDefinition() != typeof(ILicenseState<>))
                return false;
            property = (T)Activator.CreateInstance(typeof(UnlicensedState<>).MakeGenericType(t.GetGenericArguments()));
            return true;
        }
    }
}
