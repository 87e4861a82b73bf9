/*
 * Stored SECS message definition with stream and function numbers, a reply flag and an optional
 * tree of body items edited from a template.
 */
using GarnoNex.Secs.Values;
using System.Collections.Generic;

namespace FactoryHostBackEnd.Models
{
    /// <summary>
    /// テンプレートから編集した新規のメッセージを保存するクラス。
    /// 原則、内部から追記するのみであるが、画面から削除することは想定する
    /// </summary>
    public class SECSMessage
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public byte StreamNumber { get; set; }

        public byte FunctionNumber { get; set; }
        public bool ExpectsReply { get; set; }

        //messageTemplateにより編集される値
        public List<SECSMessageBody>? Value { get; set; }

    }
}
