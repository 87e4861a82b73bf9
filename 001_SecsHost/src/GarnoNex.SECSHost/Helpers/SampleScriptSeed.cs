/*
 * Seeds or upgrades a sample GEM bring-up script in the JSON script store at startup.
 * EnsureSampleScript holds the store's script lock for the whole check-then-write sequence. An
 * existing sample that has no positive delay step gets its items rebuilt. Otherwise a new sample
 * is added only if licensing allows. BuildSampleItems interleaves a Delay item between consecutive
 * message templates.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using FactoryHostBackEnd.Database;
using FactoryHostBackEnd.Models;
using GarnoNex.SECSHost.Licensing;
using Microsoft.Extensions.Logging;

namespace GarnoNex.SECSHost.Helpers;

/// <summary>
/// First-boot sample script seed: S1F1 → S1F13 → S1F17 → S2F17 → S1F11 with a configurable delay between steps.
/// </summary>
public static class SampleScriptSeed
{
    /// <summary>
    /// The name is matched case-insensitively, so a renamed copy that differs only in case still
    /// counts as the sample.
    /// </summary>
    public const string SampleScriptName = "Sample: GEM Host Init";

    /// <summary>Delay between each message send (and between GEM bring-up steps).</summary>
    public const int InterStepDelayMs = 500;

    /// <summary>Message templates in send order (a delay step between consecutive sends).</summary>
    private static readonly string[] MessageTemplates =
    [
        "S1F1",
        "S1F13",
        "S1F17",
        "S2F17",
        "S1F11"
    ];

    public static void EnsureSampleScript(JsonDataStore store, IScriptsLicenseService? license, ILogger logger)
    {
        if (store == null)
            throw new ArgumentNullException(nameof(store));
        if (logger == null)
            throw new ArgumentNullException(nameof(logger));

        lock (store.ScriptLock)
        {
            // ScriptsLive is both read and changed under ScriptLock, so no other lock holder can
            // add a duplicate sample between this lookup and the Add below.
            Script? existing = store.ScriptsLive.FirstOrDefault(s =>
                string.Equals(s.Name, SampleScriptName, StringComparison.OrdinalIgnoreCase));

            if (existing != null)
            {
                // A sample with at least one positive delay is left untouched, so user edits
                // survive as long as one delay remains.
                if (HasInterStepDelays(existing))
                {
                    logger.LogInformation(
                        "Sample script '{Name}' already present — skip seed.",
                        SampleScriptName);
                    return;
                }

                // Upgrade older samples (no delays) to include wait steps.
                existing.Items = BuildSampleItems(existing.Id, store.NextScriptItemId());
                existing.Description = BuildDescription();
                existing.UpdatedAt = DateTime.UtcNow;
                // Restores the back-reference from each item to its parent; Script.Items is
                // JSON-ignored, so the link is rebuilt in memory.
                foreach (var item in existing.Items)
                    item.Script = existing;

                store.SaveScripts();
                logger.LogInformation(
                    "Updated sample script '{Name}' with {DelayMs}ms delays between sends ({Count} items).",
                    existing.Name, InterStepDelayMs, existing.Items.Count);
                return;
            }

            // A null license service is treated as the free tier. The upgrade path above returns
            // before this check, so upgrading is never blocked by the limit.
            if (license == null || !license.HasUnlimitedScripts)
            {
                // With FreeScriptLimit at 1, any existing script stops the seed on an unlicensed
                // install.
                if (store.ScriptsLive.Count >= ScriptsLicenseConstants.FreeScriptLimit)
                {
                    logger.LogInformation(
                        "Skipping sample script seed — free tier already has {Count} script(s).",
                        store.ScriptsLive.Count);
                    return;
                }
            }

            int scriptId = store.NextScriptId();
            var script = new Script
            {
                Id = scriptId,
                Name = SampleScriptName,
                Description = BuildDescription(),
                CreatedAt = DateTime.UtcNow,
                Items = BuildSampleItems(scriptId, store.NextScriptItemId())
            };

            foreach (var item in script.Items)
                item.Script = script;

            store.ScriptsLive.Add(script);
            store.SaveScripts();

            logger.LogInformation(
                "Seeded sample script '{Name}' (ID {Id}) with {Count} steps ({DelayMs}ms between sends).",
                script.Name, script.Id, script.Items.Count, InterStepDelayMs);
        }
    }

    private static bool HasInterStepDelays(Script script)
    {
        // A null Items list yields false, which sends the sample down the rebuild path.
        var items = script.Items;
        // A missing DelayMs counts as 0, so a Delay item with no duration does not count.
        return items != null && items.Any(i =>
            i.Type == ScriptItemType.Delay && (i.DelayMs ?? 0) > 0);
    }

    private static string BuildDescription() =>
        $"Sample bring-up: S1F1 → S1F13 (Establish Comms) → S1F17 (Request Online) → " +
        $"S2F17 → S1F11, with {InterStepDelayMs}ms between each send.";

    /// <summary>
    /// Message steps with a Delay item inserted between consecutive sends.
    /// </summary>
    private static List<ScriptItem> BuildSampleItems(int scriptId, int nextItemId)
    {
        var items = new List<ScriptItem>();
        // Positions start at 1 and increase by one per item, delays included.
        int order = 1;
        // Item ids continue upward from the single id taken from the store, one per item.
        int itemId = nextItemId;

        // Worked case with five templates: messages take positions 1, 3, 5, 7 and 9 and delays
        // take 2, 4, 6 and 8, giving nine items with ids nextItemId through nextItemId+8.
        for (int i = 0; i < MessageTemplates.Length; i++)
        {
            items.Add(new ScriptItem
            {
                Id = itemId++,
                ScriptId = scriptId,
                OrderPosition = order++,
                Type = ScriptItemType.Message,
                TemplateName = MessageTemplates[i]
            });

            // Skips the last template, so no delay trails the final send.
            if (i < MessageTemplates.Length - 1)
            {
                items.Add(new ScriptItem
                {
                    Id = itemId++,
                    ScriptId = scriptId,
                    OrderPosition = order++,
                    Type = ScriptItemType.Delay,
                    DelayMs = InterStepDelayMs
                });
            }
        }

        return items;
    }
}
