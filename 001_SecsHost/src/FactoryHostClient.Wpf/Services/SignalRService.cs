/*
 * Subscribes in-process to the ISecsTrafficBus resolved from AppServices and turns its
 * method-name-plus-arguments messages into typed Action events for the UI. StartAsync attaches the
 * handler once and StopAsync detaches it, and both finish synchronously. Each published method
 * name has its own dispatcher, which checks the argument count and converts values before raising
 * its event. Dispose stops the subscription and has no further effect when called again.
 */
using System;
using FactoryHostBackEnd.Messaging;
using FactoryHostClient.Wpf.Models;
using GarnoNex.SECSHost;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace FactoryHostClient.Wpf.Services
{
    /// <summary>
    /// BFFホストがライブプロセス内に保持する SecsTrafficBus に直接桥接し、UI向け Action を発火する。
    /// </summary>
    public class SignalRService : System.IDisposable
    {
        /// <summary>
        /// Null when no service provider or bus is available; StartAsync then does nothing and
        /// IsConnected stays false.
        /// </summary>
        private readonly ISecsTrafficBus? _bus;
        private bool _subscribed;
        private bool _disposed;

        public event System.Action<string, string, string>? MessageReceived;
        public event System.Action<ScriptStartedEventArgs>? ScriptStarted;
        public event System.Action<ScriptWaitingForUserEventArgs>? ScriptWaitingForUser;
        public event System.Action<ScriptCompletedEventArgs>? ScriptCompleted;
        public event System.Action<ScriptStoppedEventArgs>? ScriptStopped;
        public event System.Action<ScriptItemStateEventArgs>? ScriptItemStarted;
        public event System.Action<ScriptItemStateEventArgs>? ScriptItemCompleted;

        /// <summary>
        /// Reports the bus subscription, not a network connection.
        /// </summary>
        public bool IsConnected => _subscribed;

        public SignalRService()
        {
            _bus = AppServices.Current?.GetService<ISecsTrafficBus>();
        }

        public Task StartAsync()
        {
            // The flag prevents attaching the handler twice, which would raise every event twice.
            if (_subscribed || _bus == null)
                return Task.CompletedTask;
            _bus.MessagePublished += OnMessagePublished;
            _subscribed = true;
            return Task.CompletedTask;
        }

        public Task StopAsync()
        {
            if (_subscribed && _bus != null)
                _bus.MessagePublished -= OnMessagePublished;
            _subscribed = false;
            return Task.CompletedTask;
        }

        private void OnMessagePublished(string method, object[] args)
        {
            // Unrecognized method names are ignored.
            switch (method)
            {
                case "MessageSent": DispatchMessageSent(args); break;
                case "ScriptStarted": DispatchScriptStarted(args); break;
                case "ScriptWaitingForUser": DispatchScriptWaitingForUser(args); break;
                case "ScriptCompleted": DispatchScriptCompleted(args); break;
                case "ScriptStopped": DispatchScriptStopped(args); break;
                case "ScriptItemStarted": DispatchScriptItemState(args, ScriptItemStarted, expectSuccess: false); break;
                case "ScriptItemCompleted": DispatchScriptItemState(args, ScriptItemCompleted, expectSuccess: true); break;
            }
        }

        private void DispatchMessageSent(object[] args)
        {
            // Missing or null arguments become empty strings.
            var direction = args.Length > 0 ? args[0]?.ToString() ?? string.Empty : string.Empty;
            var message = args.Length > 1 ? args[1]?.ToString() ?? string.Empty : string.Empty;
            // A DateTime is formatted as "HH:mm:ss.fff" and any other value uses its ToString;
            // with fewer than three arguments the current local time is used instead.
            var timestamp = args.Length > 2
                ? (args[2] is DateTime d ? d.ToString("HH:mm:ss.fff") : args[2]?.ToString() ?? string.Empty)
                : DateTime.Now.ToString("HH:mm:ss.fff");
            MessageReceived?.Invoke(direction, message, timestamp);
        }

        private void DispatchScriptStarted(object[] args)
        {
            // Messages with too few arguments are dropped without raising anything.
            if (args.Length < 2) return;
            // Convert.ToInt32 turns a null id into 0 and throws on values it cannot convert.
            var id = System.Convert.ToInt32(args[0]);
            var name = args[1]?.ToString() ?? string.Empty;
            ScriptStarted?.Invoke(new ScriptStartedEventArgs(id, name));
        }

        private void DispatchScriptWaitingForUser(object[] args)
        {
            if (args.Length < 2) return;
            var id = System.Convert.ToInt32(args[0]);
            var order = System.Convert.ToInt32(args[1]);
            ScriptWaitingForUser?.Invoke(new ScriptWaitingForUserEventArgs(id, order));
        }

        private void DispatchScriptCompleted(object[] args)
        {
            if (args.Length < 2) return;
            var id = System.Convert.ToInt32(args[0]);
            // Only a boxed true counts as success; a string "true" or null gives false.
            var success = args[1] is bool b && b;
            var error = args.Length > 2 ? args[2]?.ToString() : null;
            ScriptCompleted?.Invoke(new ScriptCompletedEventArgs(id, success, error));
        }

        private void DispatchScriptStopped(object[] args)
        {
            if (args.Length < 1) return;
            var id = System.Convert.ToInt32(args[0]);
            ScriptStopped?.Invoke(new ScriptStoppedEventArgs(id));
        }

        private void DispatchScriptItemState(object[] args, System.Action<ScriptItemStateEventArgs>? handler, bool expectSuccess)
        {
            // With no subscribers, the arguments are not converted at all.
            if (handler == null || args.Length < 3) return;
            var scriptId = System.Convert.ToInt32(args[0]);
            var itemId = System.Convert.ToInt32(args[1]);
            var order = System.Convert.ToInt32(args[2]);
            // Started updates are always successful, while completed ones fail only when the
            // fourth argument is a bool false. For example, [1, 5, 2] gives true, and [1, 5, 2,
            // false, "timeout"] gives false with error "timeout".
            var success = !expectSuccess || args.Length <= 3 || args[3] is not bool b || b;
            var error = args.Length > 4 ? args[4]?.ToString() : null;
            handler(new ScriptItemStateEventArgs(scriptId, itemId, order, success, error));
        }

        public void Dispose()
        {
            if (_disposed) return;
            // StopAsync completes synchronously, so waiting on it here does not block; a second
            // Dispose returns early.
            StopAsync().GetAwaiter().GetResult();
            _disposed = true;
        }
    }
}
