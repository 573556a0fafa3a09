// Stand-in for the instrument host framework: its service provider and the message service
// (error queue, advisory line and status line).
using System;
using System.Collections.Generic;
using Keysight.Ccl.Api;

namespace Agilent.SA.InstInterfaces
{
    public interface IMessageService
    {
        void PostErrorMsg(ScpiStatusNumber status, string message);
        void PostErrorMsgGuiOnly(ScpiStatusNumber status, string message);
        void PostAdvisoryMsg(string message);
        void ClearAdvisoryMsg(string message);
        void GetStatusLineItems(out object[] items);
        event EventHandler MessageLineChanged;
        event EventHandler StatusLineChanged;
    }

    /// <summary>
    /// The host's services by interface. The host registers them at start; a test may register
    /// its own.
    /// </summary>
    public static class InstrumentServiceProvider
    {
        static readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        static InstrumentServiceProvider()
        {
            Register<IMessageService>(new MessageService());
        }

        public static void Register<T>(T service) where T : class
        {
            lock (_services)
                _services[typeof(T)] = service;
        }

        public static T GetService<T>() where T : class
        {
            object service;
            lock (_services)
                _services.TryGetValue(typeof(T), out service);
            return service as T;
        }
    }

    /// <summary>
    /// Errors go to the SCPI error queue and the message line; an advisory goes to the message
    /// line only. The status line holds the conditions the host reports.
    /// </summary>
    public class MessageService : IMessageService
    {
        readonly Queue<KeyValuePair<int, string>> _errors = new Queue<KeyValuePair<int, string>>();
        readonly List<object> _statusItems = new List<object>();

        public string MessageLine { get; private set; }
        public event EventHandler MessageLineChanged;
        public event EventHandler StatusLineChanged;

        public void PostErrorMsg(ScpiStatusNumber status, string message)
        {
            lock (_errors)
                _errors.Enqueue(new KeyValuePair<int, string>((int)status, message));
            SetMessageLine(message);
        }

        public void PostErrorMsgGuiOnly(ScpiStatusNumber status, string message)
        {
            SetMessageLine(message);
        }

        public void PostAdvisoryMsg(string message)
        {
            SetMessageLine(message);
        }

        public void ClearAdvisoryMsg(string message)
        {
            if (MessageLine == message)
                SetMessageLine(null);
        }

        /// <summary>The oldest error as SCPI answers it, "0,\"No error\"" when there is none.</summary>
        public string NextError()
        {
            lock (_errors)
            {
                if (_errors.Count == 0)
                    return "+0,\"No error\"";
                KeyValuePair<int, string> e = _errors.Dequeue();
                return e.Key + ",\"" + e.Value + "\"";
            }
        }

        public void ClearErrors()
        {
            lock (_errors)
                _errors.Clear();
        }

        public void GetStatusLineItems(out object[] items)
        {
            lock (_statusItems)
                items = _statusItems.ToArray();
        }

        /// <summary>Adds a condition to the status line, or removes it.</summary>
        public void SetStatusItem(object item, bool present)
        {
            lock (_statusItems)
            {
                _statusItems.Remove(item);
                if (present)
                    _statusItems.Add(item);
            }
            if (StatusLineChanged != null)
                StatusLineChanged(this, EventArgs.Empty);
        }

        void SetMessageLine(string message)
        {
            MessageLine = message;
            if (MessageLineChanged != null)
                MessageLineChanged(this, EventArgs.Empty);
        }
    }
}
