/*
 * Templates that stored messages are edited from: each is keyed by name, with stream and function
 * numbers and a tree of body items declaring types and optional length rules rather than values.
 */
using System.ComponentModel.DataAnnotations;
using GarnoNex.Secs.Values;

namespace FactoryHostBackEnd.Models
{
    public class SECSMessageTemplate
    {
        [Key]
        [Required]
        public string Name { get; set; }
        public byte StreamNumber { get; set; }
        public byte FunctionNumber { get; set; }
        public List<SECSMessageTemplateBody>? Value { get; set; }
      
    }
    public class SECSMessageTemplateBody
    {
        [Key]
        public int Id { get; set; }  
        public string Label { get; set; } = string.Empty;
        public string? SECSMessageTemplateName { get; set; }
        public int OrderPosition { get; set; }
        public GarnoNex.Secs.Values.SecsValueType DataType { get; set; }
        public int? ValueLength { get; set; }  // Nullable int for Optional[2] style length constraints
        public bool? IsLengthVariant { get; set; }  // Whether length is a constraint (true) or fixed requirement (false)
        public  int? ParentId { get; set; }  
        /// <summary>
        /// Child items of a list-type node, nesting like the message body tree.
        /// </summary>
        public  List<SECSMessageTemplateBody>? List { get; set; }
    }
}
