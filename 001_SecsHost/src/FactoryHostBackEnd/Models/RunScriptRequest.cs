namespace FactoryHostBackEnd.Models
{
    /// <summary>
    /// スクリプト実行要求
    /// </summary>
    public class RunScriptRequest
    {
        /// <summary>
        /// 実行対象のデバイス名
        /// </summary>
        public string? DeviceName { get; set; }

        /// <summary>
        /// ステップ実行モードで実行するかどうか
        /// </summary>
        public bool SingleStepMode { get; set; } = true;
    }
}
