/*
 * Holds the string identifiers used to name, size, target and pick AI models, plus helpers that
 * route a request to a model. AllTypes gathers the 24 task-model identifiers from the LLM, Vision,
 * Predictive, Classification and RL groups into one set; sizes, targets, tiers and frameworks are
 * not in it. DualModel names a fast and a detailed model and maps each to a ModelCharacteristics
 * profile. DualModel.GetRecommendedModel returns one of those two names, and so does
 * Recommendations.GetRecommendedModel except for its yield-prediction entry. Naming builds and
 * splits 'type:size-variant' strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyleRen.Core.Constants;

/// <summary>
/// Standardized model types and naming conventions for syleRen engine
/// </summary>
public static class ModelTypes
{
    /// <summary>
    /// All known model type identifiers
    /// </summary>
    public static readonly HashSet<string> AllTypes = new()
    {
        LLM.GPT, LLM.Llama, LLM.Mistral, LLM.CodeLlama, LLM.Gemma, LLM.SemiconductorSpecialist,
        Vision.DefectDetection, Vision.QualityInspection, Vision.ParticleAnalysis, Vision.WaferInspection, Vision.PatternRecognition,
        Predictive.EquipmentFailure, Predictive.YieldPrediction, Predictive.MaintenancePrediction, Predictive.ProcessOptimization, Predictive.AnomalyDetection,
        Classification.AlarmClassification, Classification.ToolStateClassification, Classification.ProcessClassification, Classification.ProductClassification,
        RL.ProcessControl, RL.ResourceOptimization, RL.SchedulingOptimization, RL.RecipeOptimization
    };

    #region Model Categories

    /// <summary>
    /// Dual-model configuration for performance optimization
    /// </summary>
    public static class DualModel
    {
        public const string FastModel = "llama3.2:3b";       // Lightning-fast responses for immediate troubleshooting
        public const string DetailedModel = "gpt-oss:20b";   // Comprehensive analysis for complex scenarios
        
        /// <summary>
        /// Keyed by the two model name constants, so either name finds its profile.
        /// 'custom:predictive-yield', which Recommendations can return, has no entry here.
        /// </summary>
        public static readonly Dictionary<string, ModelCharacteristics> Characteristics = new()
        {
            [FastModel] = new ModelCharacteristics
            {
                ModelName = FastModel,
                PerformanceTier = PerformanceTier.Lightning,
                ResponseQuality = ResponseQuality.Quick,
                AverageResponseTime = TimeSpan.FromSeconds(3.5),
                MaxTokens = 400,
                UseCase = "Immediate troubleshooting guidance, quick diagnostics, real-time alerts",
                ResourceUsage = "Low GPU memory, fast inference",
                BestFor = new[] { "alarm-triage", "quick-diagnosis", "safety-checks", "initial-guidance" }
            },
            [DetailedModel] = new ModelCharacteristics
            {
                ModelName = DetailedModel,
                PerformanceTier = PerformanceTier.Detailed, 
                ResponseQuality = ResponseQuality.Expert,
                AverageResponseTime = TimeSpan.FromSeconds(96),
                MaxTokens = 2000,
                UseCase = "Comprehensive analysis, complex troubleshooting, detailed procedures",
                ResourceUsage = "High GPU memory, slower inference",
                BestFor = new[] { "root-cause-analysis", "detailed-procedures", "complex-diagnostics", "training-content" }
            }
        };

        /// <summary>
        /// Urgency always wins: an urgent request gets FastModel whatever the query type. Otherwise
        /// a case-insensitive substring test against four markers picks DetailedModel, so
        /// 'Root-Cause-Analysis' or 'detailed-procedures' go detailed while 'complex-diagnostics'
        /// gets FastModel. queryType must be non-null on the non-urgent path, because Contains is
        /// called on it.
        /// </summary>
        public static string GetRecommendedModel(bool isUrgent, string queryType)
        {
            if (isUrgent)
                return FastModel;

            return new[] { "root-cause", "detailed-procedure", "training", "documentation" }
                .Any(type => queryType.Contains(type, StringComparison.OrdinalIgnoreCase)) ? DetailedModel : FastModel;
        }
    }

    /// <summary>
    /// Large Language Model types
    /// </summary>
    public static class LLM
    {
        /// <summary>
        /// These are type identifiers collected in AllTypes, separate from concrete model names
        /// such as DualModel.FastModel.
        /// </summary>
        public const string GPT = "gpt";
        public const string Llama = "llama";
        public const string Mistral = "mistral";
        public const string CodeLlama = "codellama";
        public const string Gemma = "gemma";
        public const string SemiconductorSpecialist = "semiconductor-specialist";
    }

    /// <summary>
    /// Computer vision model types
    /// </summary>
    public static class Vision
    {
        public const string DefectDetection = "defect-detection";
        public const string QualityInspection = "quality-inspection";
        public const string ParticleAnalysis = "particle-analysis";
        public const string WaferInspection = "wafer-inspection";
        public const string PatternRecognition = "pattern-recognition";
    }

    /// <summary>
    /// Predictive analytics model types
    /// </summary>
    public static class Predictive
    {
        public const string EquipmentFailure = "equipment-failure";
        public const string YieldPrediction = "yield-prediction";
        public const string MaintenancePrediction = "maintenance-prediction";
        /// <summary>
        /// The same string is a key in Recommendations.ForSemiconductor, where it maps to
        /// DualModel.DetailedModel.
        /// </summary>
        public const string ProcessOptimization = "process-optimization";
        public const string AnomalyDetection = "anomaly-detection";
    }

    /// <summary>
    /// Reinforcement learning model types
    /// </summary>
    public static class RL
    {
        public const string ProcessControl = "process-control";
        public const string ResourceOptimization = "resource-optimization";
        public const string SchedulingOptimization = "scheduling-optimization";
        public const string RecipeOptimization = "recipe-optimization";
    }

    /// <summary>
    /// Classification model types
    /// </summary>
    public static class Classification
    {
        public const string AlarmClassification = "alarm-classification";
        public const string ToolStateClassification = "tool-state-classification";
        public const string ProcessClassification = "process-classification";
        public const string ProductClassification = "product-classification";
    }

    #endregion

    #region Model Sizes

    /// <summary>
    /// Size labels can fill the size slot of Naming.GetStandardName, though that method accepts any
    /// text there.
    /// </summary>
    public static class Size
    {
        public const string Tiny = "tiny";
        public const string Small = "small";
        public const string Medium = "medium";
        public const string Large = "large";
        public const string XLarge = "xlarge";
    }

    #endregion

    #region Deployment Targets

    /// <summary>
    /// Deployment target names, kept as lowercase strings like the other constant groups.
    /// </summary>
    public static class Target
    {
        public const string CPU = "cpu";
        public const string GPU = "gpu";
        public const string Edge = "edge";
        public const string Cloud = "cloud";
        public const string Hybrid = "hybrid";
    }

    #endregion

    #region Performance Tiers

    /// <summary>
    /// Characteristics assigns Lightning to the fast model and Detailed to the detailed one.
    /// </summary>
    public static class PerformanceTier
    {
        public const string Lightning = "lightning";
        public const string Fast = "fast";
        public const string Standard = "standard";
        public const string Detailed = "detailed";
    }

    #endregion

    #region Model Characteristics

    /// <summary>
    /// Model characteristics for intelligent selection and load balancing
    /// </summary>
    public class ModelCharacteristics
    {
        /// <summary>
        /// ModelName repeats the dictionary key the profile is stored under in
        /// DualModel.Characteristics.
        /// </summary>
        public string ModelName { get; set; } = string.Empty;
        /// <summary>
        /// Holds a value from the ModelTypes.PerformanceTier class. Inside DualModel's initializer,
        /// the right-hand PerformanceTier.Lightning resolves to that constant class rather than to
        /// this property.
        /// </summary>
        public string PerformanceTier { get; set; } = string.Empty;
        public string ResponseQuality { get; set; } = string.Empty;
        public TimeSpan AverageResponseTime { get; set; }
        public int MaxTokens { get; set; }
        public string UseCase { get; set; } = string.Empty;
        public string ResourceUsage { get; set; } = string.Empty;
        public string[] BestFor { get; set; } = Array.Empty<string>();
    }

    #endregion

    #region Response Quality Levels

    /// <summary>
    /// Characteristics uses Quick for the fast model and Expert for the detailed one.
    /// </summary>
    public static class ResponseQuality
    {
        public const string Quick = "quick";           // Short, actionable responses
        public const string Standard = "standard";     // Balanced detail and speed
        public const string Comprehensive = "comprehensive"; // Detailed analysis
        public const string Expert = "expert";         // Deep technical analysis
    }

    #endregion

    #region Framework Types

    public static class Framework
    {
        public const string Ollama = "ollama";
        public const string HuggingFace = "huggingface";
        public const string PyTorch = "pytorch";
        public const string TensorFlow = "tensorflow";
        public const string ONNX = "onnx";
        public const string Custom = "custom";
    }

    #endregion

    #region Standard Naming Patterns

    public static class Naming
    {
        /// <summary>
        /// Standard naming pattern: {type}:{size}-{optional-variant}
        /// Examples: gpt:7b, vision:xlarge, predictive:yield-prediction-v2
        /// </summary>
        public static string GetStandardName(string type, string size, string? variant = null)
        {
            // A null variant omits the suffix, e.g. ('llama', 'small', 'v2') gives
            // 'llama:small-v2' and ('llama', 'small') gives 'llama:small'. An empty variant still
            // appends a trailing '-'.
            var baseName = $"{type}:{size}";
            return variant != null ? $"{baseName}-{variant}" : baseName;
        }

        /// <summary>
        /// Parse standard model name into components
        /// </summary>
        public static (string Type, string Size, string? Variant) ParseName(string modelName)
        {
            // Only the first two colon-separated parts are used, so anything after a second ':' is
            // dropped. A name without ':' comes back whole as the type with an empty size and a
            // null variant, e.g. 'gpt' gives ('gpt', '', null).
            var parts = modelName.Split(':');
            if (parts.Length < 2)
                return (modelName, "", null);

            var type = parts[0];
            // The size is everything before the first '-', and the rest is rejoined as the
            // variant. So 'predictive:yield-prediction-v2' parses to size 'yield' and variant
            // 'prediction-v2', and 'llama3.2:3b' gives ('llama3.2', '3b', null).
            var sizeParts = parts[1].Split('-');
            var size = sizeParts[0];
            var variant = sizeParts.Length > 1 ? string.Join("-", sizeParts[1..]) : null;

            return (type, size, variant);
        }
    }

    #endregion

    #region Model Recommendations

    /// <summary>
    /// Get recommended models for specific semiconductor tasks
    /// </summary>
    public static class Recommendations
    {
        /// <summary>
        /// Keys are lowercase hyphenated task names, matching the normalization in
        /// GetRecommendedModel. All values but one point at the two DualModel names;
        /// 'yield-prediction' maps to 'custom:predictive-yield'.
        /// </summary>
        public static readonly Dictionary<string, string> ForSemiconductor = new()
        {
            // Fast model for quick responses
            ["alarm-triage"] = DualModel.FastModel,
            ["quick-diagnosis"] = DualModel.FastModel,
            ["safety-check"] = DualModel.FastModel,
            ["immediate-action"] = DualModel.FastModel,
            ["status-check"] = DualModel.FastModel,
            
            // Complex analysis tasks
            ["troubleshooting"] = DualModel.DetailedModel,
            ["process-optimization"] = DualModel.DetailedModel,
            ["root-cause-analysis"] = DualModel.DetailedModel,
            ["documentation"] = DualModel.DetailedModel,
            ["safety-analysis"] = DualModel.DetailedModel,
            
            // Predictive and specialized tasks
            ["yield-prediction"] = "custom:predictive-yield",
            ["equipment-diagnosis"] = DualModel.DetailedModel,
            ["training-content"] = DualModel.DetailedModel,
            
            // Legacy support (mapped to appropriate model)
            ["equipment-fault"] = DualModel.FastModel,   // Fast response for equipment faults
            ["process-alarm"] = DualModel.FastModel,     // Fast response for process alarms
            ["maintenance-alert"] = DualModel.FastModel  // Fast response for maintenance alerts
        };

        /// <summary>
        /// Get recommended model for a task with performance optimization
        /// </summary>
        public static string GetRecommendedModel(string task, string urgency = "normal")
        {
            // Normalize the task name
            var normalizedTask = task.ToLowerInvariant().Replace(" ", "-");
            
            // Only spaces become hyphens, so 'Root Cause Analysis' finds 'root-cause-analysis'
            // while 'root_cause_analysis' is not a key and falls back to FastModel.
            var recommendedModel = ForSemiconductor.GetValueOrDefault(normalizedTask, DualModel.FastModel);
            
            // If it's urgent and we have a detailed model, use the fast model instead
            if (urgency.Equals("high", StringComparison.OrdinalIgnoreCase) && recommendedModel == DualModel.DetailedModel)
            {
                // For example, ('troubleshooting', 'HIGH') returns FastModel here even though the
                // table maps it to DetailedModel.
                return DualModel.FastModel;
            }
            
            // Any other urgency, or a recommendation other than DetailedModel, is returned
            // unchanged. For example, 'yield-prediction' with urgency 'high' still returns
            // 'custom:predictive-yield'.
            return recommendedModel;
        }
    }

    #endregion
}
