using System.Text.Json;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SyleRen.Core.Services;

/// <summary>
/// Knowledge query service interface for RAG integration.
/// Provides pillar 1 (Public RAG), pillar 2 (Expert RAG), pillar 3 (Field RAG),
/// and pillar 4 (FAISS) knowledge retrieval.
/// </summary>
public interface IKnowledgeQueryService
{
/// <summary>
/// Search equipment manuals and troubleshooting docs from pillar 1 (Public RAG).
/// </summary>
/// <param name="query">The search query.</param>
/// <param name="category">Optional category filter (e.g., "MANUAL", "TROUBLESHOOTING").</param>
/// <param name="limit">Maximum number of results to return.</param>
/// <param name="cancellationToken">Cancellation token.</param>
/// <returns>List of matching pattern results.</returns>
System.Threading.Tasks.Task<System.Collections.Generic.List<GenericPatternResult>> SearchGenericPatternsAsync(string query, string category = null, int limit = 5, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

/// <summary>
/// Search equipment-specific fix history from pillar 2 (Expert RAG).
/// </summary>
/// <param name="query">Problem description or keywords.</param>
/// <param name="equipmentModel">Optional equipment model filter (e.g., "EtchPro-3000").</param>
/// <param name="limit">Maximum number of results to return.</param>
/// <param name="cancellationToken">Cancellation token.</param>
/// <returns>List of insight results ordered by relevance.</returns>
System.Threading.Tasks.Task<System.Collections.Generic.List<ExpertInsightResult>> SearchExpertInsightsAsync(string query, string equipmentModel = null, int limit = 5, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

/// <summary>
/// Search unit-level anomaly data from pillar 3 (Field/Faulty RAG).
/// </summary>
/// <param name="query">Anomaly description or keywords.</param>
/// <param name="equipmentId">Optional equipment ID filter.</param>
/// <param name="limit">Maximum number of results to return.</param>
/// <param name="cancellationToken">Cancellation token.</param>
/// <returns>List of field intelligence results.</returns>
System.Threading.Tasks.Task<System.Collections.Generic.List<FieldIntelligenceResult>> SearchFieldIntelligenceAsync(string query, string equipmentId = null, int limit = 5, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

/// <summary>
/// Search pillar 4 (FAISS) — general RAG documents via text search.
/// </summary>
/// <param name="query">The search query text.</param>
/// <param name="limit">Maximum number of results to return.</param>
/// <param name="cancellationToken">Cancellation token.</param>
/// <returns>List of matching RAG document results.</returns>
System.Threading.Tasks.Task<System.Collections.Generic.List<RagDocumentResult>> SearchRAGDocumentsAsync(string query, int limit = 5, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

/// <summary>
/// Search alarm fix notes from pillar 2 (Expert RAG).
/// </summary>
/// <param name="alarmCode">The alarm code to search for (e.g., "RF-201").</param>
/// <param name="equipmentId">Optional equipment ID filter.</param>
/// <param name="limit">Maximum number of results to return.</param>
/// <param name="cancellationToken">Cancellation token.</param>
/// <returns>List of alarm note results.</returns>
System.Threading.Tasks.Task<System.Collections.Generic.List<AlarmNoteResult>> SearchAlarmNotesAsync(string alarmCode, string equipmentId = null, int limit = 10, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

/// <summary>
/// Search shift observations from pillar 3 (Field/Faulty RAG).
/// </summary>
/// <param name="query">Search query text.</param>
/// <param name="equipmentId">Optional equipment ID filter.</param>
/// <param name="limit">Maximum number of results to return.</param>
/// <param name="cancellationToken">Cancellation token.</param>
/// <returns>List of matching shift observation results.</returns>
System.Threading.Tasks.Task<System.Collections.Generic.List<ShiftObservationResult>> SearchShiftObservationsAsync(string query, string equipmentId = null, int limit = 5, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));

/// <summary>
/// Query all 4 knowledge pillars in parallel and synthesize results.
/// </summary>
/// <param name="query">The search query.</param>
/// <param name="equipmentId">Equipment ID for Pillar 3 filtering.</param>
/// <param name="alarmCode">Optional alarm code for Pillar 2 filtering.</param>
/// <param name="cancellationToken">Cancellation token.</param>
/// <returns>Unified result across all 4 pillars.</returns>
System.Threading.Tasks.Task<UnifiedKnowledgeResult> QueryAllPillarsAsync(string query, string equipmentId, string alarmCode = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken));
}
