using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SyleRen.Core.Models.Equipment;

/// <summary>
/// Comprehensive usage metrics and statistics for equipment performance monitoring
/// </summary>
public class UsageMetrics
{
    /// <summary>
    /// Equipment identifier these metrics apply to
    /// </summary>
    [Required]
    [StringLength(50)]
    public string EquipmentId { get; set; } = "";

    /// <summary>
    /// Total operational time period being analyzed
    /// </summary>
    public TimeSpan Period { get; set; }

    /// <summary>
    /// Analysis period start timestamp
    /// </summary>
    public DateTime StartTime { get; set; }

    /// <summary>
    /// Analysis period end timestamp
    /// </summary>
    public DateTime EndTime { get; set; }

    /// <summary>
    /// Total hours equipment was actively processing materials
    /// </summary>
    public double ActiveProcessingHours { get; set; }

    /// <summary>
    /// Total hours equipment was idle but available
    /// </summary>
    public double IdleHours { get; set; }

    /// <summary>
    /// Total hours equipment was down for scheduled maintenance
    /// </summary>
    public double MaintenanceDowntimeHours { get; set; }

    /// <summary>
    /// Total hours equipment was down unexpectedly due to failures
    /// </summary>
    public double UnplannedDowntimeHours { get; set; }

    /// <summary>
    /// Total number of wafers successfully processed
    /// </summary>
    public int TotalWafersProcessed { get; set; }

    /// <summary>
    /// Total number of lots processed
    /// </summary>
    public int TotalLotsProcessed { get; set; }

    /// <summary>
    /// Average wafers processed per hour of active operation
    /// </summary>
    public double AverageWafersPerHour { get; set; }

    /// <summary>
    /// Equipment utilization percentage (0-100)
    /// </summary>
    [Range(0, 100)]
    public double UtilizationPercentage { get; set; }

    /// <summary>
    /// Equipment utilization rate as decimal for calculations
    /// </summary>
    public double UtilizationRate { get; set; }

    /// <summary>
    /// Overall equipment availability percentage (0-100)
    /// </summary>
    [Range(0, 100)]
    public double AvailabilityPercentage { get; set; }

    /// <summary>
    /// Number of different recipes executed during the period
    /// </summary>
    public int UniqueRecipesRun { get; set; }

    /// <summary>
    /// Number of process interruptions that required manual intervention
    /// </summary>
    public int ProcessInterruptions { get; set; }

    /// <summary>
    /// Number of chamber cleaning cycles performed
    /// </summary>
    public int ChamberCleansPerformed { get; set; }

    /// <summary>
    /// Total energy consumed during the period (kWh)
    /// </summary>
    public double TotalEnergyConsumed { get; set; }

    /// <summary>
    /// Total operating hours recorded in the analysis period
    /// </summary>
    public double TotalOperatingHours { get; set; }

    /// <summary>
    /// Energy consumption per wafer processed (kWh/wafer)
    /// </summary>
    public double EnergyPerWafer { get; set; }

    /// <summary>
    /// Peak power consumption during the period (kW)
    /// </summary>
    public double PeakPowerConsumption { get; set; }

    /// <summary>
    /// Total number of alarms generated during the period
    /// </summary>
    public int TotalAlarmsGenerated { get; set; }

    /// <summary>
    /// Number of critical alarms requiring immediate attention
    /// </summary>
    public int CriticalAlarmsGenerated { get; set; }

    /// <summary>
    /// Average process cycle time for standard recipes (minutes)
    /// </summary>
    public double AverageCycleTimeMinutes { get; set; }

    /// <summary>
    /// Minimum cycle time recorded (minutes)
    /// </summary>
    public double MinCycleTimeMinutes { get; set; }

    /// <summary>
    /// Maximum cycle time recorded (minutes)
    /// </summary>
    public double MaxCycleTimeMinutes { get; set; }

    /// <summary>
    /// Process yield percentage (0-100)
    /// </summary>
    [Range(0, 100)]
    public double ProcessYieldPercentage { get; set; }

    /// <summary>
    /// Number of wafers that required rework
    /// </summary>
    public int ReworkWafers { get; set; }

    /// <summary>
    /// Number of wafers scrapped due to process issues
    /// </summary>
    public int ScrappedWafers { get; set; }

    /// <summary>
    /// Most frequently used recipe identifier
    /// </summary>
    [StringLength(100)]
    public string? MostUsedRecipe { get; set; }

    /// <summary>
    /// Peak usage hour of day (0-23) based on historical patterns
    /// </summary>
    public int PeakUsageHour { get; set; }

    /// <summary>
    /// Usage pattern data as JSON string containing hourly/daily breakdowns
    /// </summary>
    [Column(TypeName = "nvarchar(1000)")]
    public string? UsagePatternData { get; set; }

    /// <summary>
    /// Equipment operator or responsible technician
    /// </summary>
    [StringLength(100)]
    public string? PrimaryOperator { get; set; }

    /// <summary>
    /// Timestamp when these metrics were calculated
    /// </summary>
    public DateTime CalculatedAt { get; set; } = DateTime.UtcNow;

    /// <summary>
    /// Additional custom metrics as JSON string for extensibility
    /// </summary>
    [Column(TypeName = "nvarchar(max)")]
    public string? ExtendedMetrics { get; set; }

    /// <summary>
    /// Calculate derived metrics based on raw data
    /// </summary>
    public void CalculateDerivedMetrics()
    {
        // Calculate utilization percentage
        var totalHours = Period.TotalHours;
        // Guards the divisions by Period; with a zero or negative Period both percentages keep
        // their previous values instead of being reset.
        if (totalHours > 0)
        {
            // Uses ActiveProcessingHours over the whole Period, not TotalOperatingHours, and does
            // not update UtilizationRate. Example: 60 active hours in a 100-hour Period gives
            // 60.00.
            UtilizationPercentage = Math.Round((ActiveProcessingHours / totalHours) * 100, 2);
            
            // Calculate availability
            var downTimeHours = MaintenanceDowntimeHours + UnplannedDowntimeHours;
            // Not clamped: downtime larger than Period makes this negative and the percentage
            // below zero.
            var availableHours = totalHours - downTimeHours;
            // Example: 5 maintenance plus 3 unplanned hours in 100 hours gives 92.00.
            AvailabilityPercentage = Math.Round((availableHours / totalHours) * 100, 2);
        }

        // Calculate processing rate
        if (ActiveProcessingHours > 0)
        {
            // Example: 1200 wafers over 60 active hours gives 20.00. Left unchanged when there are
            // no active hours.
            AverageWafersPerHour = Math.Round(TotalWafersProcessed / ActiveProcessingHours, 2);
        }

        // Calculate energy efficiency
        if (TotalWafersProcessed > 0)
        {
            // Four decimals because per-wafer energy is small. Example: 300 kWh over 1200 wafers
            // gives 0.2500.
            EnergyPerWafer = Math.Round(TotalEnergyConsumed / TotalWafersProcessed, 4);
        }

        // Calculate yield
        if (TotalWafersProcessed > 0)
        {
            // Only scrapped wafers are subtracted; rework wafers still count as good. Scrap above
            // the total gives a negative yield.
            var goodWafers = TotalWafersProcessed - ScrappedWafers;
            // The cast is required: without it, int division truncates the ratio to 0 or 1.
            // Example: 1170 of 1200 gives 97.50.
            ProcessYieldPercentage = Math.Round(((double)goodWafers / TotalWafersProcessed) * 100, 2);
        }
    }

    /// <summary>
    /// Get formatted usage summary
    /// </summary>
    public string GetUsageSummary()
    {
        // Reads the stored fields without recalculating, so call CalculateDerivedMetrics first for
        // current percentages. The F1 format follows the current culture's decimal separator; a
        // 100-hour Period prints as 4.2 days.
        return $"Equipment {EquipmentId}: {TotalWafersProcessed} wafers processed, " +
               $"{UtilizationPercentage:F1}% utilization, " +
               $"{AvailabilityPercentage:F1}% availability, " +
               $"{ProcessYieldPercentage:F1}% yield over {Period.TotalDays:F1} days";
    }
}
