using System;
using System.Linq;
using System.Threading.Tasks;

namespace SyleRen.Core.Services.Interfaces
{
    /// <summary>
    /// Interface for equipment condition data retrieval from SemiconductorDataSimulator or real equipment
    /// </summary>
    public interface IEquipmentDataProvider
    {
        /// <summary>
        /// Gets current equipment condition data
        /// </summary>
        Task<SyleRen.Core.Models.Equipment.EquipmentCondition> GetCurrentConditionAsync(string equipmentId);

        /// <summary>
        /// Gets equipment maintenance history
        /// </summary>
        Task<SyleRen.Core.Models.Equipment.MaintenanceHistory> GetMaintenanceHistoryAsync(string equipmentId, TimeSpan period);

        /// <summary>
        /// Gets equipment usage metrics
        /// </summary>
        Task<SyleRen.Core.Models.Equipment.UsageMetrics> GetUsageMetricsAsync(string equipmentId, TimeSpan period);

        /// <summary>
        /// Gets component level analytics
        /// </summary>
        Task<SyleRen.Core.Models.Equipment.ComponentStatus[]> GetComponentStatusAsync(string equipmentId);
    }
}
