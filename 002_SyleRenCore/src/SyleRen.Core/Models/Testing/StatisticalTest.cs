using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace SyleRen.Core.Models.Testing;

/// <summary>
/// Statistical tests for A/B testing
/// </summary>
[Serializable]
public enum StatisticalTest
{
    /// <summary>Two-sample t-test for means</summary>
    TTest,

    /// <summary>Welch's t-test for unequal variances</summary>
    WelchTTest,

    /// <summary>Chi-square test for proportions</summary>
    ChiSquare,

    /// <summary>Mann-Whitney U test (non-parametric)</summary>
    MannWhitney,

    /// <summary>Kolmogorov-Smirnov test</summary>
    KolmogorovSmirnov,

    /// <summary>Fisher's exact test</summary>
    FisherExact,

    /// <summary>Bootstrap confidence interval</summary>
    Bootstrap,

    /// <summary>Bayesian A/B testing</summary>
    Bayesian
}
