/*
 * Lifecycle states of a health model, numbered from 0 (Draft) to 5 (Failed) in declaration order.
 */
namespace SyleRen.Core.Enums
{
    public enum HealthModelStatus
    {
        /// <summary>Draft</summary>
        Draft,
        /// <summary>Validation</summary>
        Validation,
        /// <summary>Active</summary>
        Active,
        /// <summary>Deprecated</summary>
        Deprecated,
        /// <summary>Archived</summary>
        Archived,
        /// <summary>Failed</summary>
        Failed
    }
}
