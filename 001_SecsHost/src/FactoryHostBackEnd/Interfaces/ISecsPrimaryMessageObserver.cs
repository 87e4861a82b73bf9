/*
 * Defines a per-connection watcher for device-initiated SECS primary messages and the event
 * argument that carries each received message, normalizing its inputs once at construction.
 */
using System;
using GarnoNex.Secs;

namespace FactoryHostBackEnd.Interfaces;

/// <summary>
/// SECSプライマリ（デバイス発）メッセージの受信を監視するオブザーバーIF。
/// 1つのクラスで受信を検知し、監視中の各画面へ通知を流す。
/// </summary>
public interface ISecsPrimaryMessageObserver
{
    /// <summary>プライマリメッセージ受信時に発火する。</summary>
    event EventHandler<SecsPrimaryMessageEventArgs>? SecsPrimaryMessageReceived;

    /// <summary>指定接続名の監視を開始する。</summary>
    void StartWatching(string connectionName);

    /// <summary>すべての監視を停止する。</summary>
    void StopAll();
}

/// <summary>
/// プライマリメッセージ受信イベントの引数。
/// </summary>
public sealed class SecsPrimaryMessageEventArgs : EventArgs
{
    /// <summary>受信した接続名。</summary>
    public string ConnectionName { get; }

    /// <summary>受信したSECSメッセージ。</summary>
    public SecsMessage Message { get; }

    /// <summary>トランザクションID（SystemBytes）。</summary>
    public int TransactionId { get; }

    /// <summary>受信時刻（UTC）。</summary>
    public DateTime TimestampUtc { get; }

    public SecsPrimaryMessageEventArgs(string connectionName, SecsMessage message, DateTime timestampUtc)
    {
        // A null connection name becomes an empty string.
        ConnectionName = connectionName ?? string.Empty;
        // Message must not be null because the transaction ID is read from it next.
        Message = message ?? throw new ArgumentNullException(nameof(message));
        TransactionId = message.TransactionId;
        // Local and Unspecified times go through ToUniversalTime, so Unspecified is treated as
        // local time.
        TimestampUtc = timestampUtc.Kind == DateTimeKind.Utc ? timestampUtc : timestampUtc.ToUniversalTime();
    }
}
