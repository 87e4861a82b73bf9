/*
 * Shows one logged SECS message in a viewer window: the raw and detail tabs get the normalized
 * text, and a structured tab gets rows parsed from the reply body. LoadLogEntry narrows the text
 * to the message payload, reduces the StreamFunction label to an SxFy code, and hands the payload
 * to one parser per known code, or to a generic path. Each parser builds its own row list, catches
 * its own exceptions, and on failure shows a single status row. Every parser except the S2F30 one
 * fills StructuredDataGrid; S2F30 fills EcNamelistGrid. The body text is tokenized by
 * ExtractTopLevelItems, ExtractBusFormatItems and ExtractItemsFromContent, which recurse into one
 * another for nested lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using FactoryHostClient.Wpf.Helpers;
using FactoryHostClient.Wpf.Models;

namespace FactoryHostClient.Wpf.Views
{
    public partial class ResponseViewerWindow : Window
    {
        /// <summary>
        /// ECIDs from the request that came before an S2F14 reply, matched to the reply's values by
        /// position only. ParseS2F14Response reads this during LoadLogEntry, so it must be set
        /// before that call to label the rows. When it is null or shorter than the value list, the
        /// unmatched rows get a dash as their ECID.
        /// </summary>
        public IReadOnlyList<string>? PrecedingS2F13Ecids { get; set; }

        public ResponseViewerWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the titles, info line and text tabs for one entry, then picks a parser from the
        /// message code. Recognized codes select the structured tab. The generic list fallback
        /// selects the raw tab instead.
        /// </summary>
        public void LoadLogEntry(LogEntry entry)
        {
            // A null entry returns at once, leaving every control as it was.
            if (entry == null)
                return;
            // Only the Host direction counts as a request. Any other direction gets the response
            // wording in the title, panel heading and raw tab header.
            bool isRequest = entry.Direction == MessageDirection.Host;

            PanelTitleText.Text = isRequest ? "Message Request Details" : "Message Response Details";
            Title = isRequest ? "Message Request Viewer" : "Message Response Viewer";
            RawTab.Header = isRequest ? "Raw Request" : "Raw Response";

            // Each part is interpolated as given. A null StreamFunction shows as an empty segment
            // between the separators.
            MessageInfoText.Text = $"{entry.StreamFunction} | {entry.DirectionLabel} | {entry.FormattedTimestamp}";

            // Falls back from DetailedInfo to Message to a fixed placeholder, so the helper always
            // gets non-null text. The same normalized text fills both text tabs and feeds the
            // extraction below.
            var displayPayload = SecsDisplayFormatHelper.NormalizeDetailedInfo(entry.DetailedInfo ?? entry.Message ?? "No data available");
            RawResponseText.Text = displayPayload;
            DetailsText.Text = displayPayload;

            // Every parser below receives this narrowed text, not the whole payload.
            var responseText = ExtractResponseFromDetailedInfo(displayPayload);

            var functionCode = entry.StreamFunction ?? string.Empty;
            // Pulls the code out of a longer label, so "s2f14 reply" becomes "S2F14". Without a
            // match, the trimmed label is compared as it is and usually reaches the generic
            // branch.
            var functionMatch = Regex.Match(functionCode, @"S\d+F\d+", RegexOptions.IgnoreCase);
            if (functionMatch.Success)
                functionCode = functionMatch.Value.ToUpperInvariant();
            else
                functionCode = functionCode.Trim();

            // Set the ID column header for the message type.
            var idColumnHeader = "ID";
            // Only the four ID-list replies rename the column. Other codes keep "ID", although
            // several parsers later set IdColumn's header to "Field".
            if (functionCode == "S2F14")
                idColumnHeader = "ECID";
            else if (functionCode == "S1F12")
                idColumnHeader = "SVID";
            else if (functionCode == "S1F22")
                idColumnHeader = "DVID";
            else if (functionCode == "S1F24")
                idColumnHeader = "CEID";

            // The header changes only when the grid has at least two columns and the second is a
            // text column. Otherwise this step is skipped without error.
            if (StructuredDataGrid.Columns.Count > 1 &&
                StructuredDataGrid.Columns[1] is DataGridTextColumn idColumn)
            {
                idColumn.Header = idColumnHeader;
            }

            // Parse known message types.
            if (functionCode == "S2F14")
            {
                // Each branch calls ShowGenericStructuredGrid first, so the generic grid is
                // visible and titled even if the namelist grid was shown earlier.
                ShowGenericStructuredGrid();
                ParseS2F14Response(responseText);
                StructuredTab.IsSelected = true;
            }
            else if (functionCode == "S1F12")
            {
                ShowGenericStructuredGrid();
                // S1F12, S1F22 and S1F24 share the list parser. Their non-"Item" ID name makes the
                // first value of each nested list the row ID.
                ParseListResponse(responseText, "SVID", "SVNAME");
                StructuredTab.IsSelected = true;
            }
            else if (functionCode == "S1F22")
            {
                ShowGenericStructuredGrid();
                ParseListResponse(responseText, "DVID", "DVNAME");
                StructuredTab.IsSelected = true;
            }
            else if (functionCode == "S1F24")
            {
                ShowGenericStructuredGrid();
                ParseListResponse(responseText, "CEID", "CENAME");
                StructuredTab.IsSelected = true;
            }
            else if (functionCode == "S1F14")
            {
                ShowGenericStructuredGrid();
                // Fills COMMACK, MDLN and SOFTREV rows rather than one row per value.
                ParseS1F14Response(responseText);
                StructuredTab.IsSelected = true;
            }
            else if (functionCode == "S9F5")
            {
                ShowGenericStructuredGrid();
                // The rows describe the rejected message header decoded from the reply's binary
                // bytes.
                ParseS9F5Response(responseText);
                StructuredTab.IsSelected = true;
            }
            else if (functionCode == "S2F16")
            {
                ShowGenericStructuredGrid();
                // The four acknowledge branches differ only in the field label and in the function
                // that turns the code byte into text.
                ParseBinaryAckResponse(responseText, "EAC", SecsBusBodyExtractor.DescribeS2F16Eac);
                StructuredTab.IsSelected = true;
            }
            else if (functionCode == "S2F34")
            {
                ShowGenericStructuredGrid();
                ParseBinaryAckResponse(responseText, "DRACK", SecsBusBodyExtractor.DescribeS2F34Drack);
                StructuredTab.IsSelected = true;
            }
            else if (functionCode == "S2F36")
            {
                ShowGenericStructuredGrid();
                ParseBinaryAckResponse(responseText, "LRACK", SecsBusBodyExtractor.DescribeS2F36Lrack);
                StructuredTab.IsSelected = true;
            }
            else if (functionCode == "S2F38")
            {
                ShowGenericStructuredGrid();
                ParseBinaryAckResponse(responseText, "ERACK", SecsBusBodyExtractor.DescribeS2F38Erack);
                StructuredTab.IsSelected = true;
            }
            else if (functionCode == "S2F30")
            {
                // Skips ShowGenericStructuredGrid because ParseS2F30Response switches to the
                // namelist grid itself.
                ParseS2F30Response(responseText);
                StructuredTab.IsSelected = true;
            }
            else
            {
                ShowGenericStructuredGrid();
                // Resets the header for unknown codes, whichever parse path runs next.
                StructuredTab.Header = "Structured Data";
                // Try generic parsing.
                var binaryAck = SecsBusBodyExtractor.TryExtractBinaryBytes(responseText);
                if (binaryAck != null && binaryAck.Length > 0 && !SecsBusBodyExtractor.LooksLikeCurlyList(responseText))
                {
                    // The meaning text only repeats the number. For example, code 3 gives "Binary
                    // acknowledge code 3".
                    ParseBinaryAckResponse(responseText, "ACK", code => $"Binary acknowledge code {code}");
                    StructuredTab.IsSelected = true;
                }
                else
                {
                    // "Item" turns off ID pairing, so rows are labeled #1, #2 and so on. The raw
                    // tab is selected here, unlike the recognized codes.
                    ParseListResponse(responseText, "Item", "Value");
                    RawTab.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Shows StructuredDataGrid and hides the namelist grid. Only one grid is visible at a
        /// time.
        /// </summary>
        private void ShowGenericStructuredGrid()
        {
            StructuredDataGrid.Visibility = Visibility.Visible;
            EcNamelistGrid.Visibility = Visibility.Collapsed;
            StructuredTab.Header = "Structured Data";
        }

        /// <summary>
        /// The reverse of ShowGenericStructuredGrid, used only for S2F30 namelist rows.
        /// </summary>
        private void ShowEcNamelistGrid()
        {
            StructuredDataGrid.Visibility = Visibility.Collapsed;
            EcNamelistGrid.Visibility = Visibility.Visible;
            StructuredTab.Header = "EC Namelist";
        }

        /// <summary>
        /// Returns the rest of the first line that starts with "Full Response:", otherwise the rest
        /// of the first "Content:" line, otherwise the whole text. Because there are two separate
        /// passes, a "Full Response:" line wins even when a "Content:" line comes before it. Only
        /// that one line is kept, so any lines after it are dropped. Blank input gives an empty
        /// string.
        /// </summary>
        private string ExtractResponseFromDetailedInfo(string detailedInfo)
        {
            if (string.IsNullOrWhiteSpace(detailedInfo))
                return string.Empty;

            // Splitting on both characters and removing empty entries handles CRLF without
            // producing blank lines.
            var lines = detailedInfo.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in lines)
            {
                var trimmed = line.Trim();
                // The prefix match ignores case, so "full response: S2F14 (...)" gives "S2F14
                // (...)".
                if (trimmed.StartsWith("Full Response:", StringComparison.OrdinalIgnoreCase))
                    return trimmed.Substring("Full Response:".Length).Trim();
            }

            foreach (var line in lines)
            {
                var trimmed = line.Trim();
                if (trimmed.StartsWith("Content:", StringComparison.OrdinalIgnoreCase))
                    return trimmed.Substring("Content:".Length).Trim();
            }

            return detailedInfo;
        }

        /// <summary>
        /// Builds one row per reply value. Nested lists are flattened, and each value is paired
        /// with a preceding ECID by position.
        /// </summary>
        private void ParseS2F14Response(string responseText)
        {
            var constants = new List<EquipmentConstantView>();
            try
            {
                // Blank input gives one "No Data" row and returns, so the body extraction never
                // sees empty text.
                if (string.IsNullOrWhiteSpace(responseText))
                {
                    constants.Add(new EquipmentConstantView { Index = 0, ECID = "N/A", Value = "No response data available", DataType = "N/A", Status = "No Data" });
                    StructuredDataGrid.ItemsSource = constants;
                    return;
                }

                // Returns null when none of its strategies finds a body. That case shows the raw
                // text in one row.
                var messageBody = ExtractS2F14MessageBody(responseText);
                if (string.IsNullOrWhiteSpace(messageBody))
                {
                    constants.Add(new EquipmentConstantView { Index = 0, ECID = "N/A", Value = "Could not extract message body.\n\nRaw response text:\n" + responseText, DataType = "Raw", Status = "Could not extract message body" });
                    StructuredDataGrid.ItemsSource = constants;
                    return;
                }

                // Nested lists are flattened depth-first, so values at any depth become rows in
                // reply order.
                var topLevelItems = ExtractTopLevelItems(messageBody);
                var valueItems = new List<ParsedItem>();
                foreach (var item in topLevelItems)
                {
                    if (item.IsNestedList)
                        valueItems.AddRange(FlattenScalarItems(item));
                    else
                        valueItems.Add(item);
                }

                var pairedEcids = PrecedingS2F13Ecids;
                // Pairing is by position. With three values and ECIDs ["10","20"], the rows get
                // 10, 20, then a dash for the third.
                for (var i = 0; i < valueItems.Count; i++)
                {
                    var item = valueItems[i];
                    var ecid = pairedEcids != null && i < pairedEcids.Count ? pairedEcids[i] : string.Empty;
                    constants.Add(BuildS2F14Row(i, ecid, item.DataType, item.Value));
                }

                // A body that parsed to no items still shows one row with the raw body, so the
                // grid is never empty.
                if (constants.Count == 0)
                    constants.Add(new EquipmentConstantView { Index = 0, ECID = "N/A", Value = "No items found. Raw body: " + messageBody, DataType = "Raw", Status = "No items parsed" });
            }
            catch (Exception ex)
            {
                // The error row is added after any rows built before the exception, and the
                // combined list is bound below.
                constants.Add(new EquipmentConstantView { Index = 0, ECID = "Error", Value = $"Failed to parse response: {ex.Message}\n\nRaw text: {responseText}", DataType = "Error", Status = "Parse Error" });
            }

            StructuredDataGrid.ItemsSource = constants;
        }

        /// <summary>
        /// Turns one value into a row. A blank type shows as "?", and a blank ECID shows as a dash.
        /// </summary>
        private static EquipmentConstantView BuildS2F14Row(int index, string? ecid, string dataType, string value)
        {
            var normalizedType = string.IsNullOrWhiteSpace(dataType) ? "?" : dataType.Trim();
            var normalizedValue = value?.Trim() ?? string.Empty;
            var ecidLabel = string.IsNullOrWhiteSpace(ecid) ? "—" : ecid.Trim();

            // An empty value or the literal "[0]" is shown as "<Non-existent>" with status "Not
            // Found".
            if (normalizedValue == "[0]" || string.IsNullOrWhiteSpace(normalizedValue))
            {
                return new EquipmentConstantView
                {
                    Index = index,
                    ECID = ecidLabel,
                    Value = "<Non-existent>",
                    DataType = normalizedType,
                    Status = "Not Found"
                };
            }

            // Surrounding quotes are removed, so "\"OVEN\"" shows as OVEN with status OK.
            return new EquipmentConstantView
            {
                Index = index,
                ECID = ecidLabel,
                Value = normalizedValue.Trim('"', '\''),
                DataType = normalizedType,
                Status = "OK"
            };
        }

        /// <summary>
        /// Tries four strategies in turn: the extractor's curly body of the whole text; an S2F14
        /// wrapper; an angle-bracket L record; and text after a Full Response, Response or Content
        /// prefix.
        /// </summary>
        private static string? ExtractS2F14MessageBody(string responseText)
        {
            var body = SecsBusBodyExtractor.TryExtractCurlyListBody(responseText);
            if (!string.IsNullOrWhiteSpace(body))
                return body;

            // The capture runs greedily to the last ")" before the end of the text. "S2F14 ({L {U4
            // 1}})" captures "{L {U4 1}}".
            var s2f14WithCurly = Regex.Match(
                responseText,
                @"(?:Full Response:\s*)?S2F14\s*\((.+)\)\s*$",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (s2f14WithCurly.Success)
            {
                var inner = s2f14WithCurly.Groups[1].Value.Trim();
                body = SecsBusBodyExtractor.TryExtractCurlyListBody(inner);
                if (!string.IsNullOrWhiteSpace(body))
                    return body;
                // Takes the inner wrapper text as it is when it looks like a curly list, even
                // though body extraction on it failed.
                if (SecsBusBodyExtractor.LooksLikeCurlyList(inner))
                    return inner;
            }

            // The greedy match spans from the first "<L" to the last ">" in the text, so nested
            // angle records stay inside one body.
            var lRecord = Regex.Match(
                responseText,
                @"(<L\b[\s\S]*>)",
                RegexOptions.IgnoreCase);
            if (lRecord.Success)
                return lRecord.Groups[1].Value.Trim();

            // After a prefix, only a curly body is accepted. Plain text there does not count as a
            // body.
            var responsePrefix = Regex.Match(
                responseText,
                @"(?:Full\s+Response|Response|Content):\s*(.+)",
                RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (responsePrefix.Success)
            {
                body = SecsBusBodyExtractor.TryExtractCurlyListBody(responsePrefix.Groups[1].Value);
                if (!string.IsNullOrWhiteSpace(body))
                    return body;
            }

            // A null result makes ParseS2F14Response show the "Could not extract message body"
            // row.
            return null;
        }

        /// <summary>
        /// Shows up to three fields: COMMACK from a top-level binary item, and MDLN and SOFTREV
        /// from the first two ASCII values of a nested list. A second bus-format pass runs only
        /// when the first finds no COMMACK.
        /// </summary>
        private void ParseS1F14Response(string responseText)
        {
            var constants = new List<EquipmentConstantView>();

            try
            {
                // Falls back to the whole trimmed text when it looks like a curly list but no body
                // could be extracted from it.
                var body = SecsBusBodyExtractor.TryExtractCurlyListBody(responseText);
                if (string.IsNullOrWhiteSpace(body) && SecsBusBodyExtractor.LooksLikeCurlyList(responseText))
                    body = responseText.Trim();

                if (string.IsNullOrWhiteSpace(body))
                {
                    // Last resort is an S1F14 wrapper. Its inner text is used as it is when no
                    // curly body can be taken from it.
                    var s1F14 = Regex.Match(responseText, @"S1F14\s*\((.+)\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    if (s1F14.Success)
                        body = SecsBusBodyExtractor.TryExtractCurlyListBody(s1F14.Groups[1].Value) ?? s1F14.Groups[1].Value.Trim();
                }

                if (string.IsNullOrWhiteSpace(body))
                {
                    constants.Add(new EquipmentConstantView { Index = 0, ECID = "N/A", Value = "Could not extract message body.\n\nRaw response: " + responseText, DataType = "Raw", Status = "Could not extract" });
                    StructuredDataGrid.ItemsSource = constants;
                    return;
                }

                // COMMACK (B1), MDLN (A), SOFTREV (A) stay in the Structured Data grid.
                if (IdColumn != null)
                    IdColumn.Header = "Field";

                // The body is split into its first-level items, and the loop below reads only
                // these.
                var items = ExtractTopLevelItems(body);
                var commack = (string?)null;
                var mdln = (string?)null;
                var softrev = (string?)null;

                foreach (var item in items)
                {
                    // Any top-level binary scalar counts as COMMACK. A later one replaces an
                    // earlier one in this pass.
                    if (!item.IsNestedList && (item.DataType.StartsWith("B", StringComparison.OrdinalIgnoreCase) || item.DataType.Equals("Bi", StringComparison.OrdinalIgnoreCase)))
                    {
                        commack = item.Value;
                        continue;
                    }

                    if (item.IsNestedList)
                    {
                        // The first two non-blank ASCII values become MDLN and SOFTREV. A later
                        // nested list with ASCII values replaces them.
                        var asciiValues = item.NestedItems.Where(n => n.DataType.StartsWith("A", StringComparison.OrdinalIgnoreCase)).Select(n => n.Value).Where(v => !string.IsNullOrWhiteSpace(v)).ToList();
                        if (asciiValues.Count > 0)
                            mdln = asciiValues[0];
                        if (asciiValues.Count > 1)
                            softrev = asciiValues[1];
                    }
                }

                // Runs only when no COMMACK was found. It reads the unwrapped body as bus text and
                // fills only fields that are still null, so the first value found wins.
                if (commack == null)
                {
                    var content = SecsBusBodyExtractor.UnwrapCurlyListContent(body);
                    foreach (var item in ExtractBusFormatItems(content))
                    {
                        if (!item.IsNestedList && item.DataType.StartsWith("B", StringComparison.OrdinalIgnoreCase) && commack == null)
                        {
                            commack = item.Value;
                            continue;
                        }

                        if (item.IsNestedList)
                        {
                            var asciiValues = item.NestedItems.Where(n => n.DataType.StartsWith("A", StringComparison.OrdinalIgnoreCase)).Select(n => n.Value).Where(v => !string.IsNullOrWhiteSpace(v)).ToList();
                            if (asciiValues.Count > 0 && mdln == null)
                                mdln = asciiValues[0];
                            if (asciiValues.Count > 1 && softrev == null)
                                softrev = asciiValues[1];
                        }
                    }
                }

                // Index counts only the rows actually added. With no COMMACK, MDLN gets index 0.
                var index = 0;
                if (commack != null)
                {
                    // Only "0", "00" and "0x00" count as accepted. Any other text shows as "Code "
                    // plus the value, such as "Code 1".
                    var accepted = commack == "0" || commack == "0x00" || commack == "00";
                    constants.Add(new EquipmentConstantView
                    {
                        Index = index++,
                        ECID = "COMMACK",
                        Value = commack,
                        DataType = "B",
                        Status = accepted ? "Accepted" : "Code " + commack
                    });
                }

                if (mdln != null)
                    constants.Add(new EquipmentConstantView { Index = index++, ECID = "MDLN", Value = mdln, DataType = "A", Status = "OK" });
                if (softrev != null)
                    constants.Add(new EquipmentConstantView { Index = index++, ECID = "SOFTREV", Value = softrev, DataType = "A", Status = "OK" });

                // None of the three fields found gives one row with the raw body.
                if (constants.Count == 0)
                {
                    constants.Add(new EquipmentConstantView
                    {
                        Index = 0,
                        ECID = "N/A",
                        Value = "No COMMACK/MDLN/SOFTREV parsed.\n\nBody: " + body,
                        DataType = "Raw",
                        Status = "No items parsed"
                    });
                }
            }
            catch (Exception ex)
            {
                // The error row is appended after any rows added before the failure.
                constants.Add(new EquipmentConstantView { Index = 0, ECID = "Error", Value = $"Failed to parse S1F14: {ex.Message}\n\nRaw: {responseText}", DataType = "Error", Status = "Parse Error" });
            }

            StructuredDataGrid.ItemsSource = constants;
        }

        /// <summary>
        /// Parses S2F30 (EC namelist) into the namelist grid.
        /// On failure or unrecognized format, shows a single status row; does not throw to callers.
        /// </summary>
        private void ParseS2F30Response(string responseText)
        {
            ShowEcNamelistGrid();
            var entries = new List<EquipmentConstantNamelistEntry>();

            try
            {
                // Body extraction follows the same order as the S1F14 parser: curly body, the
                // trimmed text when it looks like a list, then an S2F30 wrapper.
                var body = SecsBusBodyExtractor.TryExtractCurlyListBody(responseText);
                if (string.IsNullOrWhiteSpace(body) && SecsBusBodyExtractor.LooksLikeCurlyList(responseText))
                    body = responseText.Trim();

                if (string.IsNullOrWhiteSpace(body))
                {
                    var s2f30 = Regex.Match(
                        responseText,
                        @"S2F30\s*\((.+)\)\s*$",
                        RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    // Uses the wrapper's inner text as it is when no curly body can be taken from
                    // it.
                    if (s2f30.Success)
                        body = SecsBusBodyExtractor.TryExtractCurlyListBody(s2f30.Groups[1].Value)
                            ?? s2f30.Groups[1].Value.Trim();
                }

                if (string.IsNullOrWhiteSpace(body))
                {
                    entries.Add(new EquipmentConstantNamelistEntry
                    {
                        Index = 0,
                        Ecid = "N/A",
                        Name = "Could not extract S2F30 body",
                        Status = "Could not extract"
                    });
                    EcNamelistGrid.ItemsSource = entries;
                    return;
                }

                // Each top-level item is one EC entry; its scalars are flattened and mapped.
                var topLevel = ExtractTopLevelItems(body);
                // The ordinal advances only for mapped entries. If the second item fails to map,
                // the third item gets ordinal 1.
                var ordinal = 0;
                foreach (var ecItem in topLevel)
                {
                    // Each top-level item is flattened to its scalars in order. An item with none
                    // is skipped.
                    var slots = FlattenScalarItems(ecItem);
                    if (slots.Count == 0)
                        continue;

                    // A null value becomes an empty string, so the mapper always gets non-null
                    // values paired with their types.
                    var tagged = slots.Select(s => (s.DataType, s.Value ?? string.Empty)).ToList();
                    // A null result means the scalars did not form an entry, and the item adds no
                    // row.
                    var mapped = SecsEcNamelistParser.TryMapEntry(tagged, ordinal);
                    if (mapped != null)
                    {
                        entries.Add(mapped);
                        ordinal++;
                    }
                }

                // Types shows at most the first 120 characters of the body plus an ellipsis. A
                // 200-character body shows 120 characters and "…".
                if (entries.Count == 0)
                {
                    entries.Add(new EquipmentConstantNamelistEntry
                    {
                        Index = 0,
                        Ecid = "N/A",
                        Name = "No EC namelist entries parsed",
                        Status = "Empty",
                        Types = body.Length > 120 ? body[..120] + "…" : body
                    });
                }
            }
            catch (Exception ex)
            {
                // An exception adds an error row after any entries already mapped.
                entries.Add(new EquipmentConstantNamelistEntry
                {
                    Index = 0,
                    Ecid = "Error",
                    Name = $"Failed to parse S2F30: {ex.Message}",
                    Status = "Parse Error"
                });
            }

            EcNamelistGrid.ItemsSource = entries;
            // Widens the window to at least 1000 for the namelist columns. A wider window keeps
            // its width.
            Width = Math.Max(Width, 1000);
        }

        /// <summary>
        /// Flattens an item and its nested lists into scalar items, in order.
        /// </summary>
        private static List<ParsedItem> FlattenScalarItems(ParsedItem item)
        {
            // A null item gives an empty list rather than throwing.
            var result = new List<ParsedItem>();
            if (item == null)
                return result;

            if (!item.IsNestedList)
            {
                // A scalar is dropped only when both its value and its type are blank.
                if (!string.IsNullOrWhiteSpace(item.Value) || !string.IsNullOrWhiteSpace(item.DataType))
                    result.Add(item);
                return result;
            }

            // Recursion keeps depth-first order: {L {U4 5} {L {A "x"}}} flattens to U4 5, then A
            // x.
            foreach (var child in item.NestedItems)
                result.AddRange(FlattenScalarItems(child));
            return result;
        }

        /// <summary>
        /// Shows a one-byte acknowledge as two rows: the code and its meaning from describe. Only
        /// the first extracted byte is read, and any further bytes are ignored.
        /// </summary>
        private void ParseBinaryAckResponse(string responseText, string ackName, Func<byte, string> describe)
        {
            var rows = new List<EquipmentConstantView>();
            try
            {
                if (IdColumn != null)
                    IdColumn.Header = "Field";

                var bytes = SecsBusBodyExtractor.TryExtractBinaryBytes(responseText);
                if (bytes != null && bytes.Length > 0)
                {
                    // Zero is the only accepted code. For bytes [2], the rows show "2" as Denied
                    // and describe(2) with status Error.
                    var code = bytes[0];
                    var meaning = describe(code);
                    var accepted = code == 0;
                    rows.Add(new EquipmentConstantView
                    {
                        Index = 0,
                        ECID = ackName,
                        Value = code.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        DataType = "B[1]",
                        Status = accepted ? "Accepted" : "Denied"
                    });
                    rows.Add(new EquipmentConstantView
                    {
                        Index = 1,
                        ECID = "Meaning",
                        Value = meaning,
                        DataType = "Info",
                        Status = accepted ? "OK" : "Error"
                    });
                    StructuredDataGrid.ItemsSource = rows;
                    return;
                }

                // No bytes, or an empty array, gives a "Could not extract" row naming the
                // acknowledge field.
                rows.Add(new EquipmentConstantView
                {
                    Index = 0,
                    ECID = "N/A",
                    Value = "Could not extract " + ackName + ".\n\nRaw response: " + responseText,
                    DataType = "Raw",
                    Status = "Could not extract"
                });
            }
            catch (Exception ex)
            {
                // describe is called inside the try, so an exception from it also becomes a parse
                // error row.
                rows.Add(new EquipmentConstantView
                {
                    Index = 0,
                    ECID = "Error",
                    Value = $"Failed to parse {ackName}: {ex.Message}\n\nRaw: {responseText}",
                    DataType = "Error",
                    Status = "Parse Error"
                });
            }

            StructuredDataGrid.ItemsSource = rows;
        }

        /// <summary>
        /// Decodes the binary header in an S9F5 reply into the rejected stream and function, device
        /// ID and W bit. Falls back to the first two binary items of a curly body.
        /// </summary>
        private void ParseS9F5Response(string responseText)
        {
            var rows = new List<EquipmentConstantView>();
            try
            {
                if (IdColumn != null)
                    IdColumn.Header = "Field";

                var headBytes = SecsBusBodyExtractor.TryExtractBinaryBytes(responseText);
                // TryDecodeMhead must return true. Otherwise the code goes on to the curly-body
                // fallback.
                if (headBytes != null && SecsBusBodyExtractor.TryDecodeMhead(headBytes, out var deviceId, out var stream, out var wBit, out var function))
                {
                    // The six rows get indices 0 to 5 in the order added. The last row uses the
                    // counter without advancing it.
                    var row = 0;
                    rows.Add(new EquipmentConstantView
                    {
                        Index = row++,
                        ECID = "Meaning",
                        Value = "Unrecognized Function Type (S9F5)",
                        DataType = "Info",
                        Status = "Error"
                    });
                    // Shows the rejected message as "S" plus the stream and "F" plus the function,
                    // for example stream 6 and function 11 give "S6F11".
                    rows.Add(new EquipmentConstantView
                    {
                        Index = row++,
                        ECID = "Rejected",
                        Value = $"S{stream}F{function}",
                        DataType = "SF",
                        Status = wBit ? "W-bit set" : "No reply expected"
                    });
                    rows.Add(new EquipmentConstantView
                    {
                        Index = row++,
                        ECID = "DeviceId",
                        Value = deviceId.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        DataType = "U2",
                        Status = "OK"
                    });
                    rows.Add(new EquipmentConstantView
                    {
                        Index = row++,
                        ECID = "Stream",
                        Value = stream.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        DataType = "B",
                        Status = wBit ? "W=1" : "W=0"
                    });
                    rows.Add(new EquipmentConstantView
                    {
                        Index = row++,
                        ECID = "Function",
                        Value = function.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        DataType = "B",
                        Status = "Unrecognized"
                    });
                    // The header bytes are joined as decimal numbers with spaces, and the type
                    // shows the byte count, such as B[10].
                    rows.Add(new EquipmentConstantView
                    {
                        Index = row,
                        ECID = "MHEAD",
                        Value = string.Join(" ", headBytes),
                        DataType = $"B[{headBytes.Length}]",
                        Status = "Raw header"
                    });
                    StructuredDataGrid.ItemsSource = rows;
                    return;
                }

                // Fallback: the top-level binary scalars of a curly body. The first is read as the
                // stream and the second as the function.
                var body = SecsBusBodyExtractor.TryExtractCurlyListBody(responseText);
                if (!string.IsNullOrWhiteSpace(body))
                {
                    var binaryValues = ExtractTopLevelItems(body)
                        .Where(t => !t.IsNestedList && t.DataType.StartsWith("B", StringComparison.OrdinalIgnoreCase))
                        .Select(t => t.Value)
                        .ToList();
                    // Fewer than two binary values falls through to the "Could not extract" row.
                    if (binaryValues.Count >= 2)
                    {
                        rows.Add(new EquipmentConstantView { Index = 0, ECID = "Stream", Value = binaryValues[0], DataType = "B", Status = "OK" });
                        rows.Add(new EquipmentConstantView { Index = 1, ECID = "Function", Value = binaryValues[1], DataType = "B", Status = "Unrecognized" });
                        StructuredDataGrid.ItemsSource = rows;
                        return;
                    }
                }

                rows.Add(new EquipmentConstantView
                {
                    Index = 0,
                    ECID = "N/A",
                    Value = "Could not extract S9F5 MHEAD.\n\nRaw response: " + responseText,
                    DataType = "Raw",
                    Status = "Could not extract"
                });
            }
            catch (Exception ex)
            {
                rows.Add(new EquipmentConstantView
                {
                    Index = 0,
                    ECID = "Error",
                    Value = $"Failed to parse S9F5: {ex.Message}\n\nRaw: {responseText}",
                    DataType = "Error",
                    Status = "Parse Error"
                });
            }

            StructuredDataGrid.ItemsSource = rows;
        }

        /// <summary>
        /// Used by the ID-list replies and by the generic path. The ID name decides whether the
        /// first value of each nested list becomes the row ID.
        /// </summary>
        private void ParseListResponse(string responseText, string idColumnName, string valueColumnName)
        {
            var constants = new List<EquipmentConstantView>();
            try
            {
                // Blank input gives one "No Data" row and stops here.
                if (string.IsNullOrWhiteSpace(responseText))
                {
                    constants.Add(new EquipmentConstantView { Index = 0, ECID = "N/A", Value = "No response data available", DataType = "N/A", Status = "No Data" });
                    StructuredDataGrid.ItemsSource = constants;
                    return;
                }

                string messageBody = null;
                // An SxFy wrapper is tried first. The capture runs greedily to the last ")" in the
                // text, with no end anchor.
                var functionMatch = Regex.Match(responseText, @"(?:Full Response:\s*)?S\d+F\d+\s*\((.+)\)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (functionMatch.Success)
                    messageBody = functionMatch.Groups[1].Value.Trim();

                if (string.IsNullOrWhiteSpace(messageBody))
                    messageBody = SecsBusBodyExtractor.TryExtractCurlyListBody(responseText);

                if (string.IsNullOrWhiteSpace(messageBody))
                {
                    // The non-greedy match takes the L header and text only up to the next ">".
                    var lRecordMatch = Regex.Match(responseText, @"(<L[^>]*>.*?>)", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                    if (lRecordMatch.Success)
                        messageBody = lRecordMatch.Groups[1].Value.Trim();
                }

                if (string.IsNullOrWhiteSpace(messageBody) && SecsBusBodyExtractor.LooksLikeCurlyList(responseText))
                    messageBody = SecsBusBodyExtractor.TryExtractCurlyListBody(responseText);

                // Nothing extracted gives one row with the raw response.
                if (string.IsNullOrWhiteSpace(messageBody))
                {
                    constants.Add(new EquipmentConstantView { Index = 0, ECID = "N/A", Value = "Could not extract message body.\n\nRaw response: " + responseText, DataType = "Raw", Status = "Could not extract" });
                    StructuredDataGrid.ItemsSource = constants;
                    return;
                }

                var topLevelItems = ExtractTopLevelItems(messageBody);
                // ID lists use the first value as the row ID; generic lists use #n.
                var hasIndexedPairs = !string.Equals(idColumnName, "Item", StringComparison.OrdinalIgnoreCase);

                // itemIndex advances only when a row is added, so skipped lists leave no gaps in
                // the numbering.
                var itemIndex = 0;
                foreach (var item in topLevelItems)
                {
                    if (item.IsNestedList)
                    {
                        var values = new List<string>();
                        var types = new List<string>();

                        foreach (var nestedItem in item.NestedItems)
                        {
                            // Blank and "[0]" values are dropped together with their types, so the
                            // values and types lists stay aligned.
                            if (!string.IsNullOrWhiteSpace(nestedItem.Value) && nestedItem.Value != "[0]")
                            {
                                values.Add(nestedItem.Value);
                                types.Add(nestedItem.DataType);
                            }
                        }

                        // A nested list with no usable values adds no row.
                        if (values.Count > 0)
                        {
                            string rowId;
                            string rowValue;
                            // With SVID, {L {U4 1001} {A "Temp"} {A "C"}} gives ID 1001, value
                            // "Temp, C" and type "U4, A, A".
                            if (hasIndexedPairs && values.Count >= 2)
                            {
                                rowId = values[0];
                                rowValue = string.Join(", ", values.Skip(1));
                            }
                            else if (hasIndexedPairs && values.Count == 1)
                            {
                                // A list with a single usable value uses it as the ID and leaves
                                // the value empty.
                                rowId = values[0];
                                rowValue = string.Empty;
                            }
                            else
                            {
                                // The generic path numbers rows from one: the first row is #1, and
                                // its value joins every usable value.
                                rowId = $"#{itemIndex + 1}";
                                rowValue = string.Join(", ", values);
                            }

                            constants.Add(new EquipmentConstantView
                            {
                                Index = itemIndex++,
                                ECID = rowId,
                                Value = rowValue,
                                DataType = string.Join(", ", types),
                                Status = "OK"
                            });
                        }
                    }
                    else
                    {
                        if (item.Value == "[0]" || string.IsNullOrWhiteSpace(item.Value))
                        {
                            // Index is assigned before ECID in the initializer, so the increment
                            // runs first. The row with Index 0 is labeled "#1".
                            constants.Add(new EquipmentConstantView { Index = itemIndex++, ECID = $"#{itemIndex}", Value = "<Non-existent>", DataType = item.DataType, Status = "Not Found" });
                        }
                        else
                        {
                            constants.Add(new EquipmentConstantView { Index = itemIndex++, ECID = $"#{itemIndex}", Value = item.Value, DataType = item.DataType, Status = "OK" });
                        }
                    }
                }

                // No rows at all gives one row showing the raw body.
                if (constants.Count == 0)
                    constants.Add(new EquipmentConstantView { Index = 0, ECID = "N/A", Value = "No items found. Raw body: " + messageBody, DataType = "Raw", Status = "No items parsed" });
            }
            catch (Exception ex)
            {
                constants.Add(new EquipmentConstantView { Index = 0, ECID = "Error", Value = $"Failed to parse: {ex.Message}\n\nRaw: {responseText}", DataType = "Error", Status = "Parse Error" });
            }

            StructuredDataGrid.ItemsSource = constants;
        }

        /// <summary>
        /// Extracts the first-level child items from the SECS message body's root list.
        /// </summary>
        private List<ParsedItem> ExtractTopLevelItems(string messageBody)
        {
            var content = messageBody.Trim();

            // Step 1: Unwrap the single outer root if present.
            if (SecsBusBodyExtractor.LooksLikeCurlyList(content))
            {
                content = SecsBusBodyExtractor.UnwrapCurlyListContent(content);

                // Content without braced or angled items is parsed in bus format.
                var trimmedUnwrapped = content.TrimStart();
                if (!trimmedUnwrapped.StartsWith("{", StringComparison.Ordinal) &&
                    !trimmedUnwrapped.StartsWith("<", StringComparison.Ordinal))
                {
                    return ExtractBusFormatItems(content);
                }
            }
            else if (content.StartsWith("L ", StringComparison.OrdinalIgnoreCase))
            {
                // Strips "L " only when followed by a space: "L {A \"x\"}" becomes "{A \"x\"}".
                content = content.Substring(2).Trim();
            }
            else if (content.StartsWith("<L", StringComparison.OrdinalIgnoreCase))
            {
                // The non-greedy match keeps the content between the first L header and the first
                // "</L>".
                var headerMatch = Regex.Match(content, @"<L[^>]*>(.*?)</L>", RegexOptions.IgnoreCase | RegexOptions.Singleline);
                if (headerMatch.Success)
                    content = headerMatch.Groups[1].Value.Trim();
            }

            var items = new List<ParsedItem>();
            var idx = 0;

            // Step 2: Iterate over all nested SECS items.
            while (idx < content.Length)
            {
                // Whitespace between items is skipped before each item is classified.
                while (idx < content.Length && char.IsWhiteSpace(content[idx]))
                    idx++;

                if (idx >= content.Length)
                    break;

                // Curly-brace list items must keep their hierarchy: {L ...}, {L}, {A "x"}, and nested {...}.
                if (content[idx] == '{' && idx + 1 < content.Length)
                {
                    if (content[idx + 1] == 'L' || content[idx + 1] == 'l')
                    {
                        // When no matching brace is found after idx, the general brace branch
                        // below is tried next, then the character is skipped.
                        var lEnd = SecsBusBodyExtractor.FindMatchingBrace(content, idx);
                        if (lEnd > idx)
                        {
                            // Drops the outer braces: "{L {A \"x\"}}" yields "L {A \"x\"}".
                            var lRecordContent = content.Substring(idx + 1, lEnd - idx - 1).Trim();
                            var nestedListItem = new ParsedItem
                            {
                                IsNestedList = true,
                                DataType = "L"
                            };

                            if (SecsBusBodyExtractor.LooksLikeCurlyList(lRecordContent))
                            {
                                // A record that itself looks like a curly list is unwrapped and
                                // read as bus text.
                                var innerContent = SecsBusBodyExtractor.UnwrapCurlyListContent(lRecordContent);
                                nestedListItem.NestedItems = ExtractBusFormatItems(innerContent);
                            }
                            else
                            {
                                // Strips a leading L and reads braced scalars. If none are found,
                                // it reads bus text instead, so "L A \"x\"" still yields A with
                                // value x.
                                var wrappedBody = lRecordContent.StartsWith("L", StringComparison.OrdinalIgnoreCase) ? lRecordContent.Substring(1).Trim() : lRecordContent;
                                nestedListItem.NestedItems = ExtractItemsFromContent(wrappedBody);
                                if (nestedListItem.NestedItems.Count == 0)
                                    nestedListItem.NestedItems = ExtractBusFormatItems(wrappedBody);
                            }

                            items.Add(nestedListItem);
                            // Resumes after the closing brace, so the list's children are not read
                            // again at this level.
                            idx = lEnd + 1;
                            continue;
                        }
                    }
                }

                // Any other braced record becomes a nested list when it looks like a curly list,
                // and a single scalar otherwise.
                if (content[idx] == '{')
                {
                    var recordEnd = SecsBusBodyExtractor.FindMatchingBrace(content, idx);
                    if (recordEnd > idx)
                    {
                        var recordContent = content.Substring(idx + 1, recordEnd - idx - 1).Trim();
                        if (SecsBusBodyExtractor.LooksLikeCurlyList(recordContent))
                        {
                            var nestedListItem = new ParsedItem
                            {
                                IsNestedList = true,
                                DataType = "L",
                                NestedItems = ExtractBusFormatItems(SecsBusBodyExtractor.UnwrapCurlyListContent(recordContent))
                            };
                            items.Add(nestedListItem);
                        }
                        else
                        {
                            var item = ParseItemContent(recordContent);
                            if (item != null)
                                items.Add(item);
                        }

                        idx = recordEnd + 1;
                        continue;
                    }
                }

                // An angle token ends at the first ">", and its content is read as one scalar:
                // "<U4 5>" gives type U4 and value 5.
                if (content[idx] == '<')
                {
                    var tokenEnd = content.IndexOf('>', idx);
                    if (tokenEnd > idx)
                    {
                        var itemContent = content.Substring(idx + 1, tokenEnd - idx - 1).Trim();
                        var item = ParseItemContent(itemContent);
                        if (item != null) items.Add(item);
                        idx = tokenEnd + 1;
                        continue;
                    }
                }

                // A bare L starting a curly list becomes a nested list. Advancing by the slice's
                // length skips past it.
                if (char.IsLetter(content[idx]) &&
                    (content[idx] == 'L' || content[idx] == 'l'))
                {
                    var listSlice = SecsBusBodyExtractor.TryExtractCurlyListBody(content.Substring(idx));
                    if (listSlice != null)
                    {
                        var nestedListItem = new ParsedItem
                        {
                            IsNestedList = true,
                            DataType = "L",
                            NestedItems = ExtractBusFormatItems(SecsBusBodyExtractor.UnwrapCurlyListContent(listSlice))
                        };
                        items.Add(nestedListItem);
                        idx += listSlice.Length;
                        continue;
                    }
                }

                // Any character that starts no recognized item is skipped one at a time.
                idx++;
            }

            // Step 3: Fall back to bus format items (A "text", B 0x00, L {...}).
            if (items.Count == 0)
            {
                // When no items were found, the same content is read as bus text, such as A
                // "text", B 0x00 or L {...}.
                return ExtractBusFormatItems(content);
            }

            return items;
        }

        /// <summary>
        /// Tokenizes bus text as a sequence of type tokens, each followed by a value or a list.
        /// Lists recurse through UnwrapCurlyListContent.
        /// </summary>
        private List<ParsedItem> ExtractBusFormatItems(string content)
        {
            var itemsList = new List<ParsedItem>();
            var contentIdx = 0;

            while (contentIdx < content.Length)
            {
                while (contentIdx < content.Length && char.IsWhiteSpace(content[contentIdx]))
                    contentIdx++;

                if (contentIdx >= content.Length)
                    break;

                // An L that begins a curly list becomes a nested item, and parsing resumes after
                // the list text.
                if (char.IsLetter(content[contentIdx]) &&
                    (content[contentIdx] == 'L' || content[contentIdx] == 'l'))
                {
                    var listSlice = SecsBusBodyExtractor.TryExtractCurlyListBody(content.Substring(contentIdx));
                    if (listSlice != null)
                    {
                        var nestedListItem = new ParsedItem
                        {
                            IsNestedList = true,
                            DataType = "L",
                            NestedItems = ExtractBusFormatItems(SecsBusBodyExtractor.UnwrapCurlyListContent(listSlice))
                        };
                        itemsList.Add(nestedListItem);
                        contentIdx += listSlice.Length;
                        continue;
                    }
                }

                // A position where no type token can be read is skipped by one character, so stray
                // punctuation does not stop parsing.
                if (!TryReadTypeToken(content, contentIdx, out var dataType, out var afterType))
                {
                    contentIdx++;
                    continue;
                }

                contentIdx = afterType;
                while (contentIdx < content.Length && char.IsWhiteSpace(content[contentIdx]))
                    contentIdx++;

                string itemValue;
                // Handle A (ASCII) type - has \"content\" format
                if (dataType.StartsWith("A", StringComparison.OrdinalIgnoreCase) && contentIdx < content.Length && content[contentIdx] == '"')
                {
                    // A quoted ASCII value ends at the next quote. There is no escape handling.
                    var quoteEndIdx = content.IndexOf('"', contentIdx + 1);
                    // An unterminated quote ends parsing, but items read before it are kept.
                    if (quoteEndIdx < 0)
                        break;
                    itemValue = content.Substring(contentIdx + 1, quoteEndIdx - contentIdx - 1);
                    contentIdx = quoteEndIdx + 1;
                }
                else
                {
                    // Parse numeric/binary values after the type token.
                    int valueStart = contentIdx;
                    // Get the value until whitespace, new line, or hitting the next '{' list item
                    while (contentIdx < content.Length && !char.IsWhiteSpace(content[contentIdx]) && content[contentIdx] != '{')
                        contentIdx++;
                    // A value ends at whitespace or "{", so "U4 5{...}" gives 5 and the list is
                    // read next. Surrounding quotes are trimmed, so B 0x00 keeps "0x00".
                    itemValue = content.Substring(valueStart, contentIdx - valueStart).Trim().Trim('"', '\'');
                }

                // Add the item to our collection
                itemsList.Add(new ParsedItem
                {
                    IsNestedList = false,
                    DataType = dataType,
                    Value = itemValue
                });
            }

            return itemsList;
        }

        /// <summary>
        /// Delegates to the extractor's shared type-token reader, which also reports the index just
        /// past the token.
        /// </summary>
        private static bool TryReadTypeToken(string text, int index, out string type, out int after)
        {
            return SecsBusBodyExtractor.TryReadSecsTypeToken(text, index, out type, out after);
        }

        /// <summary>
        /// Extracts items from a content string (content between outer braces, no L header)
        /// </summary>
        private List<ParsedItem> ExtractItemsFromContent(string content)
        {
            // Reads each top-level braced item as a scalar. A nested "{L {A x}}" becomes type L
            // with value "{A x}".
            var items = new List<ParsedItem>();
            var idx = 0;

            // Parse all nested items in the content
            while (idx < content.Length)
            {
                while (idx < content.Length && char.IsWhiteSpace(content[idx]))
                    idx++;

                if (idx >= content.Length)
                    break;

                if (content[idx] == '{')
                {
                    // Counts braces to find the closing one. When none closes, itemEnd stays at
                    // itemStart and the "{" is skipped by one character.
                    var braceCount = 0;
                    var itemStart = idx;
                    var itemEnd = itemStart;

                    // Find matching closing brace
                    for (var i = itemStart; i < content.Length; i++)
                    {
                        if (content[i] == '{')
                            braceCount++;
                        else if (content[i] == '}')
                        {
                            braceCount--;
                            if (braceCount == 0)
                            {
                                itemEnd = i;
                                break;
                            }
                        }
                    }

                    if (itemEnd > itemStart)
                    {
                        // The item's text is taken without its braces and trimmed before it is
                        // parsed.
                        var itemContent = content.Substring(itemStart + 1, itemEnd - itemStart - 1).Trim();
                        var item = ParseItemContent(itemContent);
                        if (item != null)
                            items.Add(item);

                        // Resumes after the item's closing brace, so inner braces are never read
                        // as separate items here.
                        idx = itemEnd + 1;
                        continue;
                    }
                }

                idx++;
            }

            return items;
        }

        /// <summary>
        /// Parses a single item's content in format "TYPE \"VALUE\"" or similar
        /// </summary>
        private ParsedItem ParseItemContent(string itemContent)
        {
            // Split by first whitespace to get type and value
            var parts = itemContent.Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
            // Empty or whitespace-only content gives null, and callers add no item for it.
            if (parts.Length == 0)
                return null;

            // The type is everything before the first space or tab, so "U4 5" gives type U4.
            var dataType = parts[0].Trim();
            // The value is the rest with quotes trimmed: "A \"x y\"" gives x y. Content with no
            // value gives an empty string.
            var itemValue = parts.Length > 1 ? parts[1].Trim().Trim('"', '\'') : "";

            return new ParsedItem
            {
                IsNestedList = false,
                DataType = dataType,
                Value = itemValue
            };
        }

        /// <summary>
        /// Closes this window. It has no other side effects.
        /// </summary>
        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
