using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SyleRen.Core.Enums;

namespace SyleRen.Core.Models.Inference;

/// <summary>
/// Maintenance scheduling constraints and preferences
/// </summary>
public class MaintenanceConstraints
{
    /// <summary>
    /// Equipment priority ordering
    /// </summary>
    public Dictionary<string, int> EquipmentPriorities { get; set; } = new();
    
    /// <summary>
    /// Minimum skill level required for different maintenance types
    /// </summary>
    public Dictionary<MaintenanceType, int> MinSkillLevels { get; set; } = new();
    
    /// <summary>
    /// Maximum duration allowed for maintenance (hours)
    /// </summary>
    public double MaxMaintenanceDurationHours { get; set; } = 48.0;
    
    /// <summary>
    /// Minimum time between maintenance activities (hours)
    /// </summary>
    public double MinTimeBetweenMaintenanceHours { get; set; } = 24.0;
    
    /// <summary>
    /// Buffer time required before/after maintenance (hours)
    /// </summary>
    public double BufferTimeBetweenTasksHours { get; set; } = 2.0;
    
    /// <summary>
    /// Maximum number of equipment units that can be down simultaneously
    /// </summary>
    public int MaxSimultaneousDownEquipment { get; set; } = 2;
    
    /// <summary>
    /// Whether to prioritize preventive over corrective maintenance
    /// </summary>
    public bool PrioritizePreventiveMaintenance { get; set; } = true;
    
    /// <summary>
    /// Preferred maintenance windows (time of day, day of week)
    /// </summary>
    public List<MaintenanceWindow> PreferredMaintenanceWindows { get; set; } = new();
    
    /// <summary>
    /// Restricted maintenance windows (production critical times)
    /// </summary>
    public List<MaintenanceWindow> RestrictedMaintenanceWindows { get; set; } = new();
    
    /// <summary>
    /// Minimum maintenance duration to consider (hours)
    /// </summary>
    public double MinMaintenanceDurationHours { get; set; } = 1.0;
    
    /// <summary>
    /// Maximum cost included in the planning period
    /// </summary>
    [Column(TypeName = "decimal(12,2)")]
    public decimal MaxBudget { get; set; } = decimal.MaxValue;
    
    /// <summary>
    /// Maximum total maintenance downtime allowed (hours)
    /// </summary>
    public double MaxTotalDowntimeHours { get; set; } = double.MaxValue;
    
    /// <summary>
    /// Available maintenance technicians and their skill levels
    /// </summary>
    public List<MaintenanceTechnician> AvailableTechnicians { get; set; } = new();
    
    /// <summary>
    /// Cost optimization vs schedule compression weight (0-1, higher = more cost focused)
    /// </summary>
    [Range(0, 1)]
    public double CostOptimizationWeight { get; set; } = 0.3;
    
    /// <summary>
    /// Schedule compression vs resource utilization weight (0-1, higher = more schedule focused)
    /// </summary>
    [Range(0, 1)]
    public double ScheduleCompressionWeight { get; set; } = 0.4;
    
    /// <summary>
    /// Resource utilization weight (0-1, higher = better resource utilization)
    /// </summary>
    [Range(0, 1)]
    public double ResourceUtilizationWeight { get; set; } = 0.3;
    
    /// <summary>
    /// Minimum advance notice required for maintenance scheduling (hours)
    /// </summary>
    public double MinNoticeHours { get; set; } = 4.0;
    
    /// <summary>
    /// Equipment grouping preferences for combined maintenance
    /// </summary>
    public List<List<string>> EquipmentGroups { get; set; } = new();
    
    /// <summary>
    /// Equipment dependencies for coordinated maintenance
    /// </summary>
    public Dictionary<string, List<string>> EquipmentDependencies { get; set; } = new();
    
    /// <summary>
    /// Spare parts availability constraints
    /// </summary>
    public Dictionary<string, SparePartAvailability> SparePartsConstraints { get; set; } = new();
    
    /// <summary>
    /// Maximum additional hours for overtime work
    /// </summary>
    public double MaxOvertimeHours { get; set; } = 16.0;
    
    /// <summary>
    /// Emergency maintenance cost multiplier
    /// </summary>
    public double EmergencyMaintenancePenalty { get; set; } = 2.0;
    
    /// <summary>
    /// Whether critical maintenance can interrupt production
    /// </summary>
    public bool AllowCriticalMaintenanceDuringProduction { get; set; } = true;
    
    /// <summary>
    /// Production schedule overlay for maintenance planning
    /// </summary>
    public List<ProductionPeriod> ProductionSchedule { get; set; } = new();
    
    /// <summary>
    /// Validates that the constraints are consistent and achievable
    /// </summary>
    public ValidationResult ValidateConstraints()
    {
        // The result starts valid. Only entries added to Errors set it invalid; warnings never do.
        var result = new ValidationResult { IsValid = true };
        
        // Check weight consistency
        var totalWeight = CostOptimizationWeight + ScheduleCompressionWeight + ResourceUtilizationWeight;
        // The 0.01 tolerance absorbs floating-point error in the sum. The defaults give 0.3 + 0.4
        // + 0.3 = 1.0 and pass, while 0.3 + 0.4 + 0.32 = 1.02 fails.
        if (Math.Abs(totalWeight - 1.0) > 0.01)
        {
            result.IsValid = false;
            // A weight mismatch is an error, unlike the window and technician checks, which only
            // warn.
            result.Errors.Add("Optimization weights must sum to 1.0");
        }
        
        // Check time window conflicts
        foreach (var preferredWindow in PreferredMaintenanceWindows)
        {
            foreach (var restrictedWindow in RestrictedMaintenanceWindows)
            {
                if (preferredWindow.OverlapsWith(restrictedWindow))
                {
                    // Each overlapping pair adds its own warning. The text uses
                    // MaintenanceWindow.ToString.
                    result.Warnings.Add($"Preferred window {preferredWindow} overlaps with restricted window {restrictedWindow}");
                }
            }
        }
        
        // Check technician availability
        if (!AvailableTechnicians.Any())
        {
            // An empty technician list is a warning and does not make the constraints invalid.
            result.Warnings.Add("No technicians specified - may limit scheduling options");
        }
        
        // Check budget constraints
        if (MaxBudget <= 0)
        {
            // The default of decimal.MaxValue passes this check. Only zero or a negative budget
            // fails.
            result.IsValid = false;
            result.Errors.Add("Maximum budget must be greater than zero");
        }
        
        return result;
    }
    
    /// <summary>
    /// Gets the effective maintenance windows considering all constraints
    /// </summary>
    public List<MaintenanceWindow> GetEffectiveMaintenanceWindows(DateTime startDate, DateTime endDate)
    {
        var effectiveWindows = new List<MaintenanceWindow>();
        
        // Start with preferred windows
        if (PreferredMaintenanceWindows.Any())
        {
            // If preferred windows exist but none falls inside the range, the result is empty. It
            // does not fall back to the whole range.
            foreach (var window in PreferredMaintenanceWindows)
            {
                var adjustedWindow = window.AdjustToDateRange(startDate, endDate);
                // A null here means the preferred window lies outside the requested range, so it
                // is dropped.
                if (adjustedWindow != null)
                {
                    effectiveWindows.Add(adjustedWindow);
                }
            }
        }
        else
        {
            // Default to all available time if no preferences specified
            effectiveWindows.Add(new MaintenanceWindow
            {
                StartTime = startDate,
                EndTime = endDate,
                WindowType = MaintenanceWindowType.Available
            });
        }
        
        // Remove restricted windows
        foreach (var restrictedWindow in RestrictedMaintenanceWindows)
        {
            // Each restricted window is applied to the pieces left by the previous one, so the
            // list can grow. For example, 08:00-18:00 minus 12:00-13:00 leaves 08:00-12:00 and
            // 13:00-18:00.
            effectiveWindows = effectiveWindows
                .SelectMany(w => w.Subtract(restrictedWindow))
                .ToList();
        }
        
        // Filter by minimum duration
        return effectiveWindows
            .Where(w => w.Duration.TotalHours >= MinMaintenanceDurationHours)
            .ToList();
    }
}

/// <summary>
/// Maintenance scheduling window
/// </summary>
public class MaintenanceWindow
{
    /// <summary>
    /// Window start time
    /// </summary>
    public DateTime StartTime { get; set; }
    
    /// <summary>
    /// Window end time
    /// </summary>
    public DateTime EndTime { get; set; }
    
    /// <summary>
    /// Type of maintenance window
    /// </summary>
    public MaintenanceWindowType WindowType { get; set; }
    
    /// <summary>
    /// Priority level for scheduling
    /// </summary>
    public int Priority { get; set; } = 1;
    
    /// <summary>
    /// Duration of the window
    /// </summary>
    public TimeSpan Duration => EndTime - StartTime;
    
    /// <summary>
    /// Checks if this window overlaps with another
    /// </summary>
    public bool OverlapsWith(MaintenanceWindow other)
    {
        // The comparisons are strict, so windows that only touch (one ends exactly when the other
        // starts) do not count as overlapping.
        return StartTime < other.EndTime && EndTime > other.StartTime;
    }
    
    /// <summary>
    /// Adjusts the window to fit within a date range
    /// </summary>
    public MaintenanceWindow? AdjustToDateRange(DateTime rangeStart, DateTime rangeEnd)
    {
        // This clamps the window to the range. For example, 06:00-20:00 within a range of
        // 08:00-18:00 becomes 08:00-18:00.
        var adjustedStart = StartTime < rangeStart ? rangeStart : StartTime;
        var adjustedEnd = EndTime > rangeEnd ? rangeEnd : EndTime;
        
        // A window wholly outside the range, or one that only touches it, leaves zero or negative
        // length and yields null.
        if (adjustedStart >= adjustedEnd)
            return null;
            
        return new MaintenanceWindow
        {
            StartTime = adjustedStart,
            EndTime = adjustedEnd,
            WindowType = WindowType,
            Priority = Priority
        };
    }
    
    /// <summary>
    /// Subtracts another window from this one
    /// </summary>
    public List<MaintenanceWindow> Subtract(MaintenanceWindow restrictedWindow)
    {
        var result = new List<MaintenanceWindow>();
        
        // Without an overlap there is nothing to cut. A restricted window that only touches this
        // one leaves it whole.
        if (!OverlapsWith(restrictedWindow))
        {
            // This returns this same instance, not a copy. Preferred windows reach here already
            // copied by AdjustToDateRange, so the caller's list objects are never returned.
            result.Add(this);
            return result;
        }
        
        // Add part before restricted window
        if (StartTime < restrictedWindow.StartTime)
        {
            // Only the part strictly before the restriction is kept. If the restriction covers the
            // whole window, neither piece is added and the result is empty.
            result.Add(new MaintenanceWindow
            {
                StartTime = StartTime,
                EndTime = restrictedWindow.StartTime,
                WindowType = WindowType,
                Priority = Priority
            });
        }
        
        // Add part after restricted window
        if (EndTime > restrictedWindow.EndTime)
        {
            // Both pieces carry over WindowType and Priority, so splitting does not change how a
            // window is ranked.
            result.Add(new MaintenanceWindow
            {
                StartTime = restrictedWindow.EndTime,
                EndTime = EndTime,
                WindowType = WindowType,
                Priority = Priority
            });
        }
        
        return result;
    }
    
    public override string ToString()
    {
        // Duration is shown in hours to one decimal place. For example, 08:00-12:30 prints as
        // 4.5h.
        return $"{WindowType}: {StartTime:yyyy-MM-dd HH:mm} - {EndTime:yyyy-MM-dd HH:mm} ({Duration.TotalHours:F1}h)";
    }
}

/// <summary>
/// Spare parts availability constraints
/// </summary>
public class SparePartAvailability
{
    /// <summary>
    /// Part identifier
    /// </summary>
    [Required]
    [StringLength(100)]
    public string PartId { get; set; } = "";
    
    /// <summary>
    /// Quantity available
    /// </summary>
    public int QuantityAvailable { get; set; }
    
    /// <summary>
    /// Lead time for delivery (days)
    /// </summary>
    public int LeadTimeDays { get; set; }
    
    /// <summary>
    /// Unit cost
    /// </summary>
    [Column(TypeName = "decimal(10,2)")]
    public decimal UnitCost { get; set; }
    
    /// <summary>
    /// Expected delivery date if ordered
    /// </summary>
    public DateTime? ExpectedDeliveryDate { get; set; }
}

/// <summary>
/// Production schedule period
/// </summary>
public class ProductionPeriod
{
    /// <summary>
    /// Period start time
    /// </summary>
    public DateTime StartTime { get; set; }
    
    /// <summary>
    /// Period end time
    /// </summary>
    public DateTime EndTime { get; set; }
    
    /// <summary>
    /// Equipment required during this period
    /// </summary>
    public List<string> RequiredEquipment { get; set; } = new();
    
    /// <summary>
    /// Production priority level
    /// </summary>
    public int Priority { get; set; } = 1;
    
    /// <summary>
    /// Description of the production period
    /// </summary>
    [StringLength(200)]
    public string Description { get; set; } = "";
}
