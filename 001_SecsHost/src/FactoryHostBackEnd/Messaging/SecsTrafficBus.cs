/*
 * Publishes outgoing SECS traffic to in-process subscribers through a SignalR-like client surface:
 * callers go through Clients, each SendAsync overload packs its arguments into an array, and the
 * bus raises MessagePublished synchronously with the method name and that array.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FactoryHostBackEnd.Models;

namespace FactoryHostBackEnd.Messaging
{
    /// <summary>
    /// バックエンドから出したSECSメッセージをフロントへプッシュするためのシンプルなメッセージバス。
    /// 旧SignalRブロードキャストを、WebSocketなしで疎結合に再現する。
    /// </summary>
    public sealed class SecsTrafficBus : ISecsTrafficBus
    {
        private readonly Proxy _proxy;

        public SecsTrafficBus()
        {
            // One proxy is created per bus and returned on every Clients access.
            _proxy = new Proxy(this);
        }

        public ISecsTrafficClients Clients => _proxy;

        public event Action<string, object[]>? MessagePublished;

        private void Raise(string method, object[] args)
        {
            // Handlers run on the sender's thread before the returned Task is handed back; a
            // handler exception is swallowed, which also skips any handlers after it in the
            // multicast delegate.
            try { MessagePublished?.Invoke(method, args); }
            catch { /* サブスク側の例外でサーバーを止めない */ }
        }

        private sealed class Proxy : ISecsTrafficClients, ISecsTrafficClientProxy
        {
            private readonly SecsTrafficBus _bus;
            public Proxy(SecsTrafficBus bus) { _bus = bus; }

            /// <summary>
            /// All, Group and Client return this same proxy, so group names and connection IDs are
            /// ignored and each send reaches every subscriber.
            /// </summary>
            public ISecsTrafficClientProxy All => this;
            public ISecsTrafficClientProxy Group(string groupName) => this;
            public ISecsTrafficClientProxy Client(string connectionId) => this;

            /// <summary>
            /// Every overload ignores the cancellation token and returns an already completed Task.
            /// </summary>
            public Task SendAsync(string method, CancellationToken cancellationToken = default)
            { _bus.Raise(method, Array.Empty<object>()); return Task.CompletedTask; }
            public Task SendAsync(string method, object arg1, CancellationToken cancellationToken = default)
            { _bus.Raise(method, new[] { arg1 }); return Task.CompletedTask; }
            public Task SendAsync(string method, object arg1, object arg2, CancellationToken cancellationToken = default)
            { _bus.Raise(method, new[] { arg1, arg2 }); return Task.CompletedTask; }
            public Task SendAsync(string method, object arg1, object arg2, object arg3, CancellationToken cancellationToken = default)
            { _bus.Raise(method, new[] { arg1, arg2, arg3 }); return Task.CompletedTask; }
            public Task SendAsync(string method, object arg1, object arg2, object arg3, object arg4, CancellationToken cancellationToken = default)
            { _bus.Raise(method, new[] { arg1, arg2, arg3, arg4 }); return Task.CompletedTask; }
            public Task SendAsync(string method, object arg1, object arg2, object arg3, object arg4, object arg5, CancellationToken cancellationToken = default)
            { _bus.Raise(method, new[] { arg1, arg2, arg3, arg4, arg5 }); return Task.CompletedTask; }
        }
    }
}
