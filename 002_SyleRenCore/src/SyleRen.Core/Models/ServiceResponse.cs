using System.Text.Json;

namespace SyleRen.Core.Models;

/// <summary>
/// Represents a standardized response from a service operation.
/// </summary>
public class ServiceResponse
{
    /// <summary>
    /// Indicates whether the operation was successful.
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Optional message describing the result.
    /// </summary>
    public string Message { get; set; }

    /// <summary>
    /// Contains error information when the operation fails.
    /// </summary>
    public ServiceError Error { get; set; }

    /// <summary>
    /// Metadata about the response.
    /// </summary>
    public ServiceMetadata Metadata { get; set; } = new ServiceMetadata();

    /// <summary>
    /// Creates a successful response with the specified message.
    /// </summary>
    /// <param name="message">Optional success message.</param>
    /// <returns>A new successful ServiceResponse instance.</returns>
    public static ServiceResponse Ok(string message = null)
    {
        // A null message is replaced by the default text. Error stays null on success.
        return new ServiceResponse
        {
            Success = true,
            Message = message ?? "Operation completed successfully"
        };
    }

    /// <summary>
    /// Creates a failed response with the specified error message and code.
    /// </summary>
    /// <param name="errorMessage">The error message.</param>
    /// <param name="errorCode">Optional error code.</param>
    /// <param name="statusCode">Optional HTTP status code (default: 500).</param>
    /// <returns>A new failed ServiceResponse instance.</returns>
    public static ServiceResponse Fail(string errorMessage, string errorCode = null, int statusCode = 500)
    {
        // Message stays null on failure; the text is carried only in Error.Message. A null
        // errorCode becomes OPERATION_FAILED.
        return new ServiceResponse
        {
            Success = false,
            Error = new ServiceError
            {
                Message = errorMessage,
                Code = errorCode ?? "OPERATION_FAILED",
                StatusCode = statusCode,
                Timestamp = DateTime.UtcNow
            }
        };
    }

    /// <summary>
    /// Creates a failed response from an exception.
    /// </summary>
    /// <param name="exception">The exception that caused the failure.</param>
    /// <param name="errorCode">Optional error code.</param>
    /// <param name="statusCode">Optional HTTP status code (default: 500).</param>
    /// <returns>A new failed ServiceResponse instance.</returns>
    public static ServiceResponse Fail(Exception exception, string errorCode = null, int statusCode = 500)
    {
        // A null errorCode is replaced by a code derived from the exception type.
        return new ServiceResponse
        {
            Success = false,
            Error = ServiceError.FromException(exception, errorCode, statusCode)
        };
    }
}

/// <summary>
/// Represents a typed service response that contains data of type T.
/// Derives from ServiceResponse and adds a Data property for the response payload.
/// </summary>
/// <typeparam name="T">The type of data contained in the response.</typeparam>
public class ServiceResponse<T> : ServiceResponse
{
    /// <summary>
    /// The data payload of the response.
    /// </summary>
    public T Data { get; set; }

    /// <summary>
    /// Creates a successful typed response with data.
    /// </summary>
    /// <param name="data">The response data.</param>
    /// <param name="message">Optional success message.</param>
    /// <returns>A new successful ServiceResponse<typeparamref name="T"/> instance.</returns>
    public static ServiceResponse<T> Ok(T data, string message = null)
    {
        return new ServiceResponse<T>
        {
            Success = true,
            Data = data,
            Message = message ?? "Operation completed successfully"
        };
    }

    /// <summary>
    /// Creates a failed typed response with the specified error message and code.
    /// </summary>
    /// <param name="errorMessage">The error message.</param>
    /// <param name="errorCode">Optional error code.</param>
    /// <param name="statusCode">Optional HTTP status code (default: 500).</param>
    /// <returns>A new failed ServiceResponse<typeparamref name="T"/> instance.</returns>
    public static ServiceResponse<T> Fail(string errorMessage, string errorCode = null, int statusCode = 500)
    {
        // Same body as the non-generic Fail, but it returns ServiceResponse<T> so typed operations
        // keep their declared type.
        return new ServiceResponse<T>
        {
            Success = false,
            Error = new ServiceError
            {
                Message = errorMessage,
                Code = errorCode ?? "OPERATION_FAILED",
                StatusCode = statusCode,
                Timestamp = DateTime.UtcNow
            }
        };
    }

    /// <summary>
    /// Creates a failed typed response from an exception.
    /// </summary>
    /// <param name="exception">The exception that caused the failure.</param>
    /// <param name="errorCode">Optional error code.</param>
    /// <param name="statusCode">Optional HTTP status code (default: 500).</param>
    /// <returns>A new failed ServiceResponse<typeparamref name="T"/> instance.</returns>
    public static ServiceResponse<T> Fail(Exception exception, string errorCode = null, int statusCode = 500)
    {
        return new ServiceResponse<T>
        {
            Success = false,
            Error = ServiceError.FromException(exception, errorCode, statusCode)
        };
    }

    /// <summary>
    /// Creates a failed typed response with validation errors.
    /// </summary>
    /// <param name="validationErrors">Collection of validation errors.</param>
    /// <returns>A new failed ServiceResponse<typeparamref name="T"/> instance.</returns>
    public static ServiceResponse<T> ValidationError(Dictionary<string, string[]> validationErrors)
    {
        // The resulting error carries status 400 and code VALIDATION_ERROR, with the field errors
        // in Details.
        return new ServiceResponse<T>
        {
            Success = false,
            Error = ServiceError.ValidationError(validationErrors)
        };
    }

    /// <summary>
    /// Creates a failed typed response indicating a resource was not found.
    /// </summary>
    /// <param name="resourceName">Name of the resource that was not found.</param>
    /// <param name="resourceId">ID of the resource that was not found.</param>
    /// <returns>A new failed ServiceResponse<typeparamref name="T"/> instance.</returns>
    public static ServiceResponse<T> NotFound(string resourceName, object resourceId)
    {
        // The resulting error carries status 404, with resourceName and resourceId in Details.
        return new ServiceResponse<T>
        {
            Success = false,
            Error = ServiceError.NotFound(resourceName, resourceId)
        };
    }

    /// <summary>
    /// Creates a failed typed response indicating an authentication error.
    /// </summary>
    /// <param name="message">Optional authentication error message.</param>
    /// <returns>A new failed ServiceResponse<typeparamref name="T"/> instance.</returns>
    public static ServiceResponse<T> Unauthorized(string message = null)
    {
        // The resulting error carries status 401. A null message becomes "Authentication
        // required".
        return new ServiceResponse<T>
        {
            Success = false,
            Error = ServiceError.Unauthorized(message)
        };
    }

    /// <summary>
    /// Creates a failed typed response indicating an authorization error.
    /// </summary>
    /// <param name="message">Optional authorization error message.</param>
    /// <returns>A new failed ServiceResponse<typeparamref name="T"/> instance.</returns>
    public static ServiceResponse<T> Forbidden(string message = null)
    {
        // The resulting error carries status 403. A null message becomes "Access denied".
        return new ServiceResponse<T>
        {
            Success = false,
            Error = ServiceError.Forbidden(message)
        };
    }
}

/// <summary>
/// Contains metadata about a service response.
/// </summary>
public class ServiceMetadata
{
    /// <summary>
    /// Unique identifier for the request that generated this response.
    /// </summary>
    public string RequestId { get; set; }

    /// <summary>
    /// Name of the service that generated this response.
    /// </summary>
    public string ServiceName { get; set; }

    /// <summary>
    /// Version of the service that generated this response.
    /// </summary>
    public string ServiceVersion { get; set; }

    /// <summary>
    /// Timestamp when the response was generated.
    /// </summary>
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Processing time in milliseconds.
    /// </summary>
    public TimeSpan? ProcessingTime { get; set; }

    /// <summary>
    /// Additional metadata properties.
    /// </summary>
    public Dictionary<string, object> Additional { get; set; } = new Dictionary<string, object>();
}

/// <summary>
/// Contains detailed error information for service operations.
/// </summary>
public class ServiceError
{
    /// <summary>
    /// Human-readable error message.
    /// </summary>
    public string Message { get; set; } = "";

    /// <summary>
    /// Error code that can be used for programmatic error handling.
    /// </summary>
    public string Code { get; set; } = "";

    /// <summary>
    /// HTTP status code associated with the error.
    /// </summary>
    public int StatusCode { get; set; } = 500;

    /// <summary>
    /// UTC timestamp when the error occurred.
    /// </summary>
    public DateTime Timestamp { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Additional details about the error, such as stack trace in development.
    /// </summary>
    public Dictionary<string, object> Details { get; set; }

    /// <summary>
    /// Inner error details when nested errors occur.
    /// </summary>
    public ServiceError InnerError { get; set; }

    /// <summary>
    /// Request ID associated with the error for tracking purposes.
    /// </summary>
    public string RequestId { get; set; }

    /// <summary>
    /// Service name where the error occurred.
    /// </summary>
    public string ServiceName { get; set; }

    /// <summary>
    /// Creates a ServiceError from an exception.
    /// </summary>
    /// <param name="exception">The exception to convert.</param>
    /// <param name="errorCode">Optional error code.</param>
    /// <param name="statusCode">Optional HTTP status code (default: 500).</param>
    /// <returns>A new ServiceError instance.</returns>
    public static ServiceError FromException(Exception exception, string errorCode = null, int statusCode = 500)
    {
        // exception.Message is copied verbatim in every environment. An explicit errorCode takes
        // precedence over the type-derived one.
        var error = new ServiceError
        {
            Message = exception.Message,
            Code = errorCode ?? GetErrorCodeFromException(exception),
            StatusCode = statusCode,
            Timestamp = DateTime.UtcNow
        };

        // Exception type, stack trace, source and the inner chain are attached only in
        // Development. The message and code are always returned.
        if (IsDevelopmentEnvironment())
        {
            error.Details = new Dictionary<string, object>
            {
                ["exceptionType"] = exception.GetType().Name,
                ["stackTrace"] = exception.StackTrace ?? "",
                ["source"] = exception.Source ?? ""
            };

            if (exception.InnerException != null)
            {
                // Follows the InnerException chain one level per call. Inner errors always get a
                // type-derived code and status 500, whatever the caller passed.
                error.InnerError = FromException(exception.InnerException, null, 500);
            }
        }

        return error;
    }

    /// <summary>
    /// Creates a ServiceError for validation failures.
    /// </summary>
    /// <param name="validationErrors">Collection of validation errors.</param>
    /// <param name="message">Optional message.</param>
    /// <returns>A new ServiceError instance.</returns>
    public static ServiceError ValidationError(Dictionary<string, string[]> validationErrors, string message = null)
    {
        // validationErrors must not be null, because ToDictionary throws on null. Each string[] is
        // stored as object, so it serializes as a JSON array under its field name.
        return new ServiceError
        {
            Message = message ?? "Validation failed",
            Code = "VALIDATION_ERROR",
            StatusCode = 400,
            Details = validationErrors.ToDictionary(kvp => kvp.Key, kvp => (object)kvp.Value),
            Timestamp = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Creates a ServiceError for resource not found scenarios.
    /// </summary>
    /// <param name="resourceType">Type of resource that was not found.</param>
    /// <param name="resourceId">ID of the resource that was not found.</param>
    /// <returns>A new ServiceError instance.</returns>
    public static ServiceError NotFound(string resourceType, object resourceId)
    {
        // resourceId is formatted into the message with its ToString, and a null id prints as ''.
        // The raw object is kept in Details.
        return new ServiceError
        {
            Message = $"{resourceType} with ID '{resourceId}' was not found",
            Code = "RESOURCE_NOT_FOUND",
            StatusCode = 404,
            Details = new Dictionary<string, object>
            {
                ["resourceType"] = resourceType,
                ["resourceId"] = resourceId
            },
            Timestamp = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Creates a ServiceError for authentication failures.
    /// </summary>
    /// <param name="message">Optional message.</param>
    /// <returns>A new ServiceError instance.</returns>
    public static ServiceError Unauthorized(string message = null)
    {
        return new ServiceError
        {
            Message = message ?? "Authentication required",
            Code = "UNAUTHORIZED",
            StatusCode = 401,
            Timestamp = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Creates a ServiceError for authorization failures.
    /// </summary>
    /// <param name="message">Optional message.</param>
    /// <returns>A new ServiceError instance.</returns>
    public static ServiceError Forbidden(string message = null)
    {
        return new ServiceError
        {
            Message = message ?? "Access denied",
            Code = "FORBIDDEN",
            StatusCode = 403,
            Timestamp = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Creates a ServiceError for service unavailability.
    /// </summary>
    /// <param name="serviceName">Name of the unavailable service.</param>
    /// <param name="message">Optional message.</param>
    /// <returns>A new ServiceError instance.</returns>
    public static ServiceError ServiceUnavailable(string serviceName, string message = null)
    {
        return new ServiceError
        {
            Message = message ?? $"Service {serviceName} is currently unavailable",
            Code = "SERVICE_UNAVAILABLE",
            StatusCode = 503,
            Details = new Dictionary<string, object> { ["unavailableService"] = serviceName },
            Timestamp = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Creates a ServiceError for dependency failures.
    /// </summary>
    /// <param name="dependencyName">Name of the dependency that failed.</param>
    /// <param name="message">Optional message.</param>
    /// <returns>A new ServiceError instance.</returns>
    public static ServiceError DependencyError(string dependencyName, string message = null)
    {
        return new ServiceError
        {
            Message = message ?? $"Dependency {dependencyName} is not available",
            Code = "DEPENDENCY_ERROR",
            StatusCode = 502,
            Details = new Dictionary<string, object> { ["dependency"] = dependencyName },
            Timestamp = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Creates a ServiceError for timeout scenarios.
    /// </summary>
    /// <param name="operation">Name of the operation that timed out.</param>
    /// <param name="timeout">Timeout duration.</param>
    /// <returns>A new ServiceError instance.</returns>
    public static ServiceError Timeout(string operation, TimeSpan timeout)
    {
        // TotalSeconds keeps fractions, so a 1500 ms timeout reads "timed out after 1.5 seconds".
        return new ServiceError
        {
            Message = $"Operation '{operation}' timed out after {timeout.TotalSeconds} seconds",
            Code = "OPERATION_TIMEOUT",
            StatusCode = 408,
            Details = new Dictionary<string, object>
            {
                ["operation"] = operation,
                ["timeoutSeconds"] = timeout.TotalSeconds
            },
            Timestamp = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Creates a ServiceError for rate limiting.
    /// </summary>
    /// <param name="maxRequests">Maximum requests allowed.</param>
    /// <param name="window">Time window.</param>
    /// <returns>A new ServiceError instance.</returns>
    public static ServiceError RateLimit(int maxRequests, TimeSpan window)
    {
        // For example, 100 requests per one minute reads "100 requests per 60 seconds", with
        // windowSeconds = 60.
        return new ServiceError
        {
            Message = $"Rate limit exceeded: {maxRequests} requests per {window.TotalSeconds} seconds",
            Code = "RATE_LIMIT_EXCEEDED",
            StatusCode = 429,
            Details = new Dictionary<string, object>
            {
                ["maxRequests"] = maxRequests,
                ["windowSeconds"] = window.TotalSeconds
            },
            Timestamp = DateTime.UtcNow
        };
    }

    private static string GetErrorCodeFromException(Exception exception)
    {
        // Arms are tested in order. ArgumentNullException derives from ArgumentException, so it
        // must stay above it to keep its own code. Types not listed, such as
        // ArgumentOutOfRangeException, fall to the nearest listed base type or to INTERNAL_ERROR.
        return exception switch
        {
            ArgumentNullException => "MISSING_ARGUMENT",
            ArgumentException => "INVALID_ARGUMENT",
            InvalidOperationException => "INVALID_OPERATION",
            UnauthorizedAccessException => "UNAUTHORIZED",
            NotSupportedException => "NOT_SUPPORTED",
            TimeoutException => "OPERATION_TIMEOUT",
            HttpRequestException => "HTTP_REQUEST_ERROR",
            TaskCanceledException => "OPERATION_CANCELLED",
            _ => "INTERNAL_ERROR"
        };
    }

    private static bool IsDevelopmentEnvironment()
    {
        // When ASPNETCORE_ENVIRONMENT is unset, it counts as production. The comparison ignores
        // case and the variable is read on each call.
        return string.Equals(
            Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT") ?? "production",
            "Development",
            StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Converts the ServiceError to a formatted string.
    /// </summary>
    /// <returns>Formatted error string.</returns>
    public override string ToString()
    {
        var result = $"[{Code}] {Message}";

        // With null or empty Details, only "[Code] Message" is returned. Otherwise indented JSON
        // follows on new lines, so the result spans several lines.
        if (Details?.Any() == true)
        {
            var detailsJson = JsonSerializer.Serialize(Details, new JsonSerializerOptions { WriteIndented = true });
            result += $"\nDetails: {detailsJson}";
        }

        return result;
    }
}
