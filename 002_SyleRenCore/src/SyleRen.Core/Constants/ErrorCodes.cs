/*
 * Defines the system's error codes as string constants grouped by area. Each code is an uppercase
 * prefix, an underscore and a three-digit number. Three lookups work over these codes:
 * GetErrorMessage maps an exact code to a fixed English message, GetErrorCategory reads only the
 * first three characters to name its group, and IsValidErrorCode checks the shape alone with a
 * regular expression. The lookups share no state and can be called in any order. They agree only
 * through the constants declared here, so a new code needs its own arm in GetErrorMessage, and a
 * new prefix also needs an arm in GetErrorCategory.
 */
using System.Linq;

namespace SyleRen.Core.Constants
{
    /// <summary>
    /// Standard error codes for the SyleRen Model Serving system
    /// </summary>
    public static class ErrorCodes
    {
        /// <summary>
        /// System/General errors
        /// </summary>
        public static class System
        {
            /// <summary>
            /// GetErrorCategory reads the SYS prefix as System. Numbers start at 001 and run
            /// without gaps within the group, so SYS_008 is the last one here.
            /// </summary>
            public const string InternalError = "SYS_001";
            public const string ServiceUnavailable = "SYS_002";
            public const string Timeout = "SYS_003";
            public const string ConfigurationError = "SYS_004";
            public const string DatabaseError = "SYS_005";
            public const string NetworkError = "SYS_006";
            public const string ResourceExhausted = "SYS_007";
            public const string MaintenanceMode = "SYS_008";
        }

        /// <summary>
        /// Authentication and Authorization errors
        /// </summary>
        public static class Authentication
        {
            /// <summary>
            /// These codes use the four-letter prefix AUTH, which the validation pattern allows.
            /// GetErrorCategory sees only AUT, the first three characters, and so reports AUTH_002
            /// as Authentication.
            /// </summary>
            public const string InvalidCredentials = "AUTH_001";
            public const string TokenExpired = "AUTH_002";
            public const string TokenInvalid = "AUTH_003";
            public const string InsufficientPermissions = "AUTH_004";
            public const string AccountLocked = "AUTH_005";
            public const string SessionExpired = "AUTH_006";
            public const string TwoFactorRequired = "AUTH_007";
            public const string PasswordPolicyViolation = "AUTH_008";
        }

        /// <summary>
        /// Model management errors
        /// </summary>
        public static class Model
        {
            /// <summary>
            /// MDL codes, like every group, must hold string values distinct from all other
            /// constants. GetErrorMessage uses each constant as a switch arm, and the compiler
            /// rejects an arm whose pattern an earlier arm already handled.
            /// </summary>
            public const string ModelNotFound = "MDL_001";
            public const string ModelNotAvailable = "MDL_002";
            public const string ModelLoadFailed = "MDL_003";
            public const string IncompatibleModel = "MDL_004";
            public const string ModelCorrupted = "MDL_005";
            public const string ModelTooLarge = "MDL_006";
            public const string UnsupportedModelType = "MDL_007";
            public const string ModelValidationFailed = "MDL_008";
        }

        /// <summary>
        /// Deployment errors
        /// </summary>
        public static class Deployment
        {
            /// <summary>
            /// DEP codes map to Deployment in GetErrorCategory. If DEP_009 were added here without
            /// a matching arm in GetErrorMessage, it would still get the category Deployment but
            /// the message Unknown error occurred.
            /// </summary>
            public const string DeploymentNotFound = "DEP_001";
            public const string DeploymentFailed = "DEP_002";
            public const string InsufficientResources = "DEP_003";
            public const string DeploymentConflict = "DEP_004";
            public const string InvalidConfiguration = "DEP_005";
            public const string ScalingFailed = "DEP_006";
            public const string HealthCheckFailed = "DEP_007";
            public const string RollbackFailed = "DEP_008";
        }

        /// <summary>
        /// Inference errors
        /// </summary>
        public static class Inference
        {
            /// <summary>
            /// Inference is the only group with nine codes. INF_009 still fits the three-digit
            /// number in the validation pattern, which allows up to 999 per prefix.
            /// </summary>
            public const string InvalidInput = "INF_001";
            public const string InputTooLarge = "INF_002";
            public const string OutputGenerationFailed = "INF_003";
            public const string ContentPolicyViolation = "INF_004";
            public const string RateLimitExceeded = "INF_005";
            public const string ModelOverloaded = "INF_006";
            public const string InferenceTimeout = "INF_007";
            public const string InvalidPrompt = "INF_008";
            public const string TokenLimitExceeded = "INF_009";
        }

        /// <summary>
        /// Training errors
        /// </summary>
        public static class Training
        {
            /// <summary>
            /// TRN codes are categorised as Training. The prefix must stay uppercase, because both
            /// the regular expression and the category switch compare case-sensitively, so trn_001
            /// would fail validation and be categorised as Unknown.
            /// </summary>
            public const string TrainingFailed = "TRN_001";
            public const string InsufficientData = "TRN_002";
            public const string DataValidationFailed = "TRN_003";
            public const string TrainingTimeout = "TRN_004";
            public const string CheckpointCorrupted = "TRN_005";
            public const string HyperparameterError = "TRN_006";
            public const string ConvergenceFailure = "TRN_007";
            public const string TrainingCancelled = "TRN_008";
        }

        /// <summary>
        /// Data errors
        /// </summary>
        public static class Data
        {
            /// <summary>
            /// DAT codes are categorised as Data. Member names may repeat across groups, but the
            /// string values must not, because the category and message lookups see only the value.
            /// </summary>
            public const string DataNotFound = "DAT_001";
            public const string DataCorrupted = "DAT_002";
            public const string StorageFull = "DAT_003";
            public const string AccessDenied = "DAT_004";
            public const string InvalidFormat = "DAT_005";
            public const string DataTooLarge = "DAT_006";
            public const string BackupFailed = "DAT_007";
            public const string SyncFailed = "DAT_008";
        }

        /// <summary>
        /// Validation errors
        /// </summary>
        public static class Validation
        {
            /// <summary>
            /// VAL codes are categorised as Validation. Model.ModelValidationFailed (MDL_008) and
            /// Testing.TestValidationFailed (TST_008) share the number 008 with VAL_008 but not its
            /// prefix, so each of the three keeps its own message.
            /// </summary>
            public const string RequiredFieldMissing = "VAL_001";
            public const string InvalidFieldValue = "VAL_002";
            public const string FormatError = "VAL_003";
            public const string RangeError = "VAL_004";
            public const string DuplicateValue = "VAL_005";
            public const string InvalidReference = "VAL_006";
            public const string BusinessRuleViolation = "VAL_007";
            public const string SchemaValidationFailed = "VAL_008";
        }

        /// <summary>
        /// Integration errors
        /// </summary>
        public static class Integration
        {
            /// <summary>
            /// INT codes are categorised as Integration. The INT prefix differs from INF only in
            /// its last letter, and GetErrorCategory tells the two apart because it compares all
            /// three characters.
            /// </summary>
            public const string ExternalServiceUnavailable = "INT_001";
            public const string APICallFailed = "INT_002";
            public const string InvalidResponse = "INT_003";
            public const string ConnectionFailed = "INT_004";
            public const string AuthenticationFailed = "INT_005";
            public const string RateLimitedByExternal = "INT_006";
            public const string VersionMismatch = "INT_007";
            public const string ProtocolError = "INT_008";
        }

        /// <summary>
        /// Safety and Compliance errors
        /// </summary>
        public static class Safety
        {
            /// <summary>
            /// SAF codes are categorised as Safety. The category comes only from the prefix, so
            /// SAF_007 is reported as Safety even though its name describes unauthorized access
            /// rather than an authentication failure.
            /// </summary>
            public const string SafetyViolation = "SAF_001";
            public const string ComplianceViolation = "SAF_002";
            public const string UnsafeOperation = "SAF_003";
            public const string EmergencyStop = "SAF_004";
            public const string AuditTrailMissing = "SAF_005";
            public const string PolicyViolation = "SAF_006";
            public const string UnauthorizedAccess = "SAF_007";
            public const string DataPrivacyViolation = "SAF_008";
        }

        /// <summary>
        /// Testing and Evaluation errors
        /// </summary>
        public static class Testing
        {
            /// <summary>
            /// TST codes are categorised as Testing. The message for TST_001 names an A/B test
            /// specifically, while the other codes in this group use general test wording.
            /// </summary>
            public const string TestNotFound = "TST_001";
            public const string TestConfigurationError = "TST_002";
            public const string InsufficientSampleSize = "TST_003";
            public const string TestAlreadyRunning = "TST_004";
            public const string TestResultsIncomplete = "TST_005";
            public const string StatisticalSignificanceError = "TST_006";
            public const string TestConflict = "TST_007";
            public const string TestValidationFailed = "TST_008";
        }

        /// <summary>
        /// Gets the user-friendly error message for a given error code
        /// </summary>
        /// <param name="errorCode">The error code</param>
        /// <returns>User-friendly error message</returns>
        public static string GetErrorMessage(string errorCode)
        {
            // Each arm compares the whole string exactly against one constant, and every constant
            // declared above has its own arm. Lowercase, padded or unknown codes, and null, all
            // reach the discard arm. For example, SYS_003 yields Operation timed out, while
            // SYS_009 or sys_003 yields Unknown error occurred.
            return errorCode switch
            {
                // System Errors
                System.InternalError => "An internal system error occurred",
                System.ServiceUnavailable => "Service is temporarily unavailable",
                System.Timeout => "Operation timed out",
                System.ConfigurationError => "System configuration error",
                System.DatabaseError => "Database operation failed",
                System.NetworkError => "Network connectivity issue",
                System.ResourceExhausted => "System resources exhausted",
                System.MaintenanceMode => "System is in maintenance mode",

                // Authentication Errors
                Authentication.InvalidCredentials => "Invalid username or password",
                Authentication.TokenExpired => "Authentication token has expired",
                Authentication.TokenInvalid => "Invalid authentication token",
                Authentication.InsufficientPermissions => "Insufficient permissions for this operation",
                Authentication.AccountLocked => "Account has been locked",
                Authentication.SessionExpired => "Session has expired",
                Authentication.TwoFactorRequired => "Two-factor authentication required",
                Authentication.PasswordPolicyViolation => "Password does not meet policy requirements",

                // Model Errors
                Model.ModelNotFound => "Requested model was not found",
                Model.ModelNotAvailable => "Model is not currently available",
                Model.ModelLoadFailed => "Failed to load model",
                Model.IncompatibleModel => "Model is incompatible with current system",
                Model.ModelCorrupted => "Model files are corrupted",
                Model.ModelTooLarge => "Model exceeds size limits",
                Model.UnsupportedModelType => "Unsupported model type",
                Model.ModelValidationFailed => "Model validation failed",

                // Deployment Errors
                Deployment.DeploymentNotFound => "Deployment not found",
                Deployment.DeploymentFailed => "Deployment operation failed",
                Deployment.InsufficientResources => "Insufficient system resources for deployment",
                Deployment.DeploymentConflict => "Deployment conflicts with existing deployment",
                Deployment.InvalidConfiguration => "Invalid deployment configuration",
                Deployment.ScalingFailed => "Failed to scale deployment",
                Deployment.HealthCheckFailed => "Deployment health check failed",
                Deployment.RollbackFailed => "Failed to rollback deployment",

                // Inference Errors
                Inference.InvalidInput => "Invalid input provided",
                Inference.InputTooLarge => "Input exceeds maximum size limit",
                Inference.OutputGenerationFailed => "Failed to generate response",
                Inference.ContentPolicyViolation => "Content violates usage policies",
                Inference.RateLimitExceeded => "Rate limit exceeded",
                Inference.ModelOverloaded => "Model is currently overloaded",
                Inference.InferenceTimeout => "Inference request timed out",
                Inference.InvalidPrompt => "Invalid or malformed prompt",
                Inference.TokenLimitExceeded => "Token limit exceeded",

                // Training Errors
                Training.TrainingFailed => "Model training failed",
                Training.InsufficientData => "Insufficient training data",
                Training.DataValidationFailed => "Training data validation failed",
                Training.TrainingTimeout => "Training operation timed out",
                Training.CheckpointCorrupted => "Training checkpoint is corrupted",
                Training.HyperparameterError => "Invalid hyperparameter configuration",
                Training.ConvergenceFailure => "Training failed to converge",
                Training.TrainingCancelled => "Training was cancelled",

                // Data Errors
                Data.DataNotFound => "Requested data not found",
                Data.DataCorrupted => "Data corruption detected",
                Data.StorageFull => "Storage capacity exceeded",
                Data.AccessDenied => "Access denied to data resource",
                Data.InvalidFormat => "Invalid data format",
                Data.DataTooLarge => "Data exceeds size limits",
                Data.BackupFailed => "Data backup operation failed",
                Data.SyncFailed => "Data synchronization failed",

                // Validation Errors
                Validation.RequiredFieldMissing => "Required field is missing",
                Validation.InvalidFieldValue => "Invalid field value",
                Validation.FormatError => "Data format error",
                Validation.RangeError => "Value is outside valid range",
                Validation.DuplicateValue => "Duplicate value not allowed",
                Validation.InvalidReference => "Invalid reference or relationship",
                Validation.BusinessRuleViolation => "Business rule violation",
                Validation.SchemaValidationFailed => "Schema validation failed",

                // Integration Errors
                Integration.ExternalServiceUnavailable => "External service is unavailable",
                Integration.APICallFailed => "External API call failed",
                Integration.InvalidResponse => "Invalid response from external service",
                Integration.ConnectionFailed => "Failed to connect to external service",
                Integration.AuthenticationFailed => "Authentication failed with external service",
                Integration.RateLimitedByExternal => "Rate limited by external service",
                Integration.VersionMismatch => "API version mismatch",
                Integration.ProtocolError => "Protocol communication error",

                // Safety Errors
                Safety.SafetyViolation => "Safety protocol violation detected",
                Safety.ComplianceViolation => "Compliance requirement violation",
                Safety.UnsafeOperation => "Operation deemed unsafe",
                Safety.EmergencyStop => "Emergency stop triggered",
                Safety.AuditTrailMissing => "Audit trail information missing",
                Safety.PolicyViolation => "Policy violation detected",
                Safety.UnauthorizedAccess => "Unauthorized access attempt",
                Safety.DataPrivacyViolation => "Data privacy violation",

                // Testing Errors
                Testing.TestNotFound => "A/B test not found",
                Testing.TestConfigurationError => "Test configuration error",
                Testing.InsufficientSampleSize => "Insufficient sample size for test",
                Testing.TestAlreadyRunning => "Test is already running",
                Testing.TestResultsIncomplete => "Test results are incomplete",
                Testing.StatisticalSignificanceError => "Statistical significance not achieved",
                Testing.TestConflict => "Test conflicts with existing test",
                Testing.TestValidationFailed => "Test validation failed",

                _ => "Unknown error occurred"
            };
        }

        /// <summary>
        /// Gets the category for a given error code
        /// </summary>
        /// <param name="errorCode">The error code</param>
        /// <returns>Error category</returns>
        public static string GetErrorCategory(string errorCode)
        {
            // Returns Unknown for null, empty or shorter-than-three-character input, which also
            // keeps Substring from throwing. A two-character input such as SY stops here.
            if (string.IsNullOrEmpty(errorCode) || errorCode.Length < 3)
                return "Unknown";

            // Only the prefix is read, so the rest of the string is never checked. SYS_abc and
            // SYSTEM both give System, and AUTH_001 gives Authentication through AUT.
            var prefix = errorCode.Substring(0, 3);
            // Prefixes compare case-sensitively, so any prefix not listed, including a lowercase
            // form of a listed one, falls to Unknown.
            return prefix switch
            {
                "SYS" => "System",
                "AUT" => "Authentication",
                "MDL" => "Model",
                "DEP" => "Deployment",
                "INF" => "Inference",
                "TRN" => "Training",
                "DAT" => "Data",
                "VAL" => "Validation",
                "INT" => "Integration",
                "SAF" => "Safety",
                "TST" => "Testing",
                _ => "Unknown"
            };
        }

        /// <summary>
        /// Validates if an error code is in the correct format
        /// </summary>
        /// <param name="errorCode">The error code to validate</param>
        /// <returns>True if valid format</returns>
        public static bool IsValidErrorCode(string errorCode)
        {
            // Null and empty strings return false before the regular expression runs.
            if (string.IsNullOrEmpty(errorCode))
                return false;

            // The global:: qualifier is needed because inside this class the name System resolves
            // to the nested System class above rather than the namespace. The pattern accepts
            // three or four uppercase letters, an underscore and exactly three digits, checking
            // shape only. ABC_999 passes even though no such code exists, while INF_01, inf_001
            // and SYS001 fail.
            return global::System.Text.RegularExpressions.Regex.IsMatch(errorCode, @"^[A-Z]{3,4}_\d{3}$");
        }
    }
}
