namespace FactoryHostBackEnd.Models
{
    /// <summary>
    /// デバイスのステータス情報を表すクラス。
    /// デバイスの接続状態や接続情報を含む。
    /// </summary>
    public class DeviceStatus
    {
        /// <summary>
        /// デバイス名。
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// デバイスとの接続状態。
        /// 接続中の場合はtrue、未接続の場合はfalse。
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// デバイスのステータス詳細情報。
        /// 接続状態の詳細や追加情報を格納する。
        /// </summary>
        public string StatusInfo { get; set; }

        /// <summary>
        /// デバイスのIPアドレス。
        /// 接続設定に登録されている場合のみ値を持つ。
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        /// デバイスのポート番号。
        /// 接続設定に登録されている場合のみ値を持つ。
        /// </summary>
        public int? Port { get; set; }

        /// <summary>
        /// デバイスのデバイスID。
        /// HSMSのデバイスIDを表す。
        /// </summary>
        public int? DeviceId { get; set; }
    }
}
