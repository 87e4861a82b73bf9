namespace SyleRen.Core.Models.Deployments
{
    /// <summary>
    /// Authentication methods
    /// </summary>
    public enum AuthenticationMethod
    {
        /// <summary>
        /// None is 0, so an unset authentication method means no authentication.
        /// </summary>
        None,
        ApiKey,
        JWT,
        OAuth2,
        Basic,
        Certificate
    }

    /// <summary>
    /// Circuit breaker states
    /// </summary>
    public enum CircuitBreakerState
    {
        /// <summary>
        /// Closed is 0, so a new breaker starts in the state that lets calls through.
        /// </summary>
        Closed,
        Open,
        HalfOpen
    }

    /// <summary>
    /// Endpoint types
    /// </summary>
    public enum EndpointType
    {
        Inference,
        Health,
        Metrics,
        Admin,
        Debug,
        WebSocket
    }

    /// <summary>
    /// Load balancing algorithms
    /// </summary>
    public enum LoadBalancingAlgorithm
    {
        RoundRobin,
        WeightedRoundRobin,
        LeastConnections,
        LeastResponseTime,
        Random,
        ConsistentHash,
        IpHash
    }

    /// <summary>
    /// Rate limiting strategies
    /// </summary>
    public enum RateLimitStrategy
    {
        FixedWindow,
        SlidingWindow,
        TokenBucket
    }

    /// <summary>
    /// Actions to take when rate limit exceeded
    /// </summary>
    public enum RateLimitAction
    {
        /// <summary>
        /// Reject is 0 and therefore the default action.
        /// </summary>
        Reject,
        Queue,
        Throttle
    }
}
