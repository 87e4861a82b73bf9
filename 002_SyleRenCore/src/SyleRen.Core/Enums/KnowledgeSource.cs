namespace SyleRen.Core.Enums
{
    /// <summary>
    /// Indicates the source of knowledge used for a response
    /// </summary>
    public enum KnowledgeSource
    {
        /// <summary>
        /// Generic model knowledge (no specific context)
        /// </summary>
        GenericFoundation,
        /// <summary>
        /// Expert knowledge
        /// </summary>
        FiresideChats,
        /// <summary>
        /// Learned knowledge from user interactions
        /// </summary>
        LearnedKnowledge,
        /// <summary>
        /// Manufacturer equipment manual
        /// </summary>
        EquipmentManual,
        /// <summary>
        /// Autonomous agent decision
        /// </summary>
        Agent,
        /// <summary>
        /// LLM-generated inference (synthesis process)
        /// </summary>
        LLMInference
    }
}
