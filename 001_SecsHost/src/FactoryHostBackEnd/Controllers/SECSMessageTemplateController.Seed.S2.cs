/*
 * Rebuilds the stream 2 SECS message templates in the store. It first loads every template whose
 * name is in a fixed list of 23 names, deletes their body trees and rows, and then builds 23 fresh
 * templates in memory and saves them. Each template body is a flat list of SECSMessageTemplateBody
 * rows ordered by OrderPosition. List-shaped messages put a List root at position 0 and their
 * items after it, all first stored with ParentId null. WireListParentIds links items to their root
 * only after the rows are stored, and a second save writes those links. Outcomes come back as an
 * Ok or a 500 status object, not as a thrown exception.
 */
using FactoryHostBackEnd.Database;
using FactoryHostBackEnd.Models;
using GarnoNex.Secs.Values;

namespace FactoryHostBackEnd.Controllers
{
	public partial class SECSMessageTemplateController
	{
		/// <summary>
		/// On success it returns Ok with a message and a count. The count is the number of
		/// templates built here, 23, not the number found in the store. Any exception from the
		/// query, the deletes or the saves lands in the catch below.
		/// </summary>
		public async Task<object> InitializeS2Templates(TemplateDbShim context)
		{
			try
			{
				// Define S2 standard messages that need to be updated/created
				string[] templateNamesToDelete = new string[]
				{
					"S2F0", "S2F13", "S2F14", "S2F15", "S2F16", "S2F17", "S2F18",
					"S2F21", "S2F22", "S2F23", "S2F24", "S2F29", "S2F30", "S2F31",
					"S2F32", "S2F33", "S2F34", "S2F35", "S2F36", "S2F37", "S2F38",
					"S2F41", "S2F42"
				};

				// Only names in the list above match, so templates of other streams and unlisted
				// stream 2 names such as S2F25 are left as they are. Include loads each template's
				// Value rows so they can be handed to the recursive delete.
				var existingTemplates = await context.SECSMessageTemplates
					.Where(t => templateNamesToDelete.Contains(t.Name))
					.Include(t => t.Value)
					.ToListAsync();

				// Delete child nodes recursively for each template's Value tree
				if (existingTemplates.Any())
				{
					// Body rows are deleted first, one template at a time. The matched templates
					// themselves are then removed together by a single RemoveRange.
					foreach (var template in existingTemplates)
					{
						// A template whose Value is null or empty skips the recursive delete. S2F0
						// and S2F17 are built below with no body at all.
						if (template.Value != null && template.Value.Any())
						{
							foreach (var rootNode in template.Value)
							{
								// Each loaded body row goes to DeleteTemplateBodyRecursive. Every
								// call is awaited before the next starts, so the deletes run in
								// sequence on the same context.
								await DeleteTemplateBodyRecursive(context, rootNode);
							}
						}
					}

					context.SECSMessageTemplates.RemoveRange(existingTemplates);
					// This save runs before anything new is added, so the old rows with these
					// names leave the store before new ones of the same name are inserted. When
					// nothing matched, as on a first run, no save happens here.
					await context.SaveChangesAsync();
				}

				// Collects the new templates. The whole list later goes to AddRangeAsync and
				// WireListParentIds, and its Count feeds the reply.
				var templates = new List<SECSMessageTemplate>();

				// S2F0 - Abort Stream
				templates.Add(new SECSMessageTemplate
				{
					Name = "S2F0",
					StreamNumber = 2,
					FunctionNumber = 0,
					Value = new List<SECSMessageTemplateBody>()
				});

				// S2F13 - Equipment Constant Request
				// Format: <L((Optional) <U4>)>
				var s2f13Namelist = new SECSMessageTemplateBody
				{
					OrderPosition = 0,
					DataType = SecsValueType.List,
					Label = "ECIDList"
				};
				// Item rows start at OrderPosition 1, below the root at 0. ParentId stays null
				// until the wiring step after the first save.
				var s2f13ECID = new SECSMessageTemplateBody
				{
					OrderPosition = 1,
					DataType = SecsValueType.U4,
					Label = "ECID (Equipment Constant ID: U4, 0-4294967295)",
					ParentId = null
				};
				// Value lists the root first and the item second, matching their OrderPosition
				// values 0 and 1.
				templates.Add(new SECSMessageTemplate
				{
					Name = "S2F13",
					StreamNumber = 2,
					FunctionNumber = 13,
					Value = new List<SECSMessageTemplateBody>
					{
						s2f13Namelist,
						s2f13ECID
					}
				});

				// S2F14 - Equipment Constant Data
				// Format: <L<ECV>>
				var s2f14Namelist = new SECSMessageTemplateBody
				{
					OrderPosition = 0,
					DataType = SecsValueType.List,
					Label = "ECVList"
				};
				// DataType None marks an item whose label says its value type varies, so no fixed
				// SECS format is recorded for it.
				var s2f14ECV = new SECSMessageTemplateBody
				{
					OrderPosition = 1,
					DataType = SecsValueType.None,
					Label = "ECV (Equipment Constant Value: variable type)",
					ParentId = null
				};
				templates.Add(new SECSMessageTemplate
				{
					Name = "S2F14",
					StreamNumber = 2,
					FunctionNumber = 14,
					Value = new List<SECSMessageTemplateBody>
					{
						s2f14Namelist,
						s2f14ECV
					}
				});

				// S2F15 - New Equipment Constant Send
				// Format: <L<2 ECID ECV>>
				var s2f15EcpList = new SECSMessageTemplateBody
				{
					OrderPosition = 0,
					DataType = SecsValueType.List,
					Label = "ECID_ECV_Pairs"
				};
				// The pair is itself a List at position 1, followed by ECID at 2 and ECV at 3.
				// This template therefore holds two List rows and four rows in all.
				var s2f15PairList = new SECSMessageTemplateBody
				{
					OrderPosition = 1,
					DataType = SecsValueType.List,
					Label = "ECID_ECV_Pair",
					ParentId = null
				};
				templates.Add(new SECSMessageTemplate
				{
					Name = "S2F15",
					StreamNumber = 2,
					FunctionNumber = 15,
					Value = new List<SECSMessageTemplateBody>
					{
						s2f15EcpList,
						s2f15PairList,
						new SECSMessageTemplateBody
						{
							OrderPosition = 2,
							DataType = SecsValueType.U4,
							Label = "ECID (Equipment Constant ID: U4, 0-4294967295)",
							ParentId = null
						},
						new SECSMessageTemplateBody
						{
							OrderPosition = 3,
							DataType = SecsValueType.None,
							Label = "ECV (Equipment Constant Value: variable type)",
							ParentId = null
						}
					}
				});

				// S2F16 - New Equipment Constant Acknowledge
				// Format: <B:1>
				templates.Add(new SECSMessageTemplate
				{
					Name = "S2F16",
					StreamNumber = 2,
					FunctionNumber = 16,
					Value = new List<SECSMessageTemplateBody>
					{
						new SECSMessageTemplateBody
						{
							// Single-item acknowledge bodies have no list root, so the lone item
							// sits at position 0 and leaves nothing to wire.
							OrderPosition = 0,
							DataType = SecsValueType.Binary,
							Label = "EAC (Equipment Acknowledge Code: B:1, 0=OK, 1=NotExist, 2=Busy, 3=OutOfRange)"
						}
					}
				});

				// S2F17 - Date and Time Request
				// Format: <empty>
				templates.Add(new SECSMessageTemplate
				{
					Name = "S2F17",
					StreamNumber = 2,
					FunctionNumber = 17,
					Value = new List<SECSMessageTemplateBody>()
				});

				// S2F18 - Date and Time Data
				// Format: <A>
				templates.Add(new SECSMessageTemplate
				{
					Name = "S2F18",
					StreamNumber = 2,
					FunctionNumber = 18,
					Value = new List<SECSMessageTemplateBody>
					{
						new SECSMessageTemplateBody
						{
							// The 12, 16 or 32 byte length of TIME appears only in the label;
							// nothing here enforces it.
							OrderPosition = 0,
							DataType = SecsValueType.AsciiString,
							Label = "TIME (Time: A, 12/16/32 bytes based on TimeFormat EC)"
						}
					}
				});

				// S2F21 - Remote Command Send
				// Format: <A>
				templates.Add(new SECSMessageTemplate
				{
					Name = "S2F21",
					StreamNumber = 2,
					FunctionNumber = 21,
					Value = new List<SECSMessageTemplateBody>
					{
						new SECSMessageTemplateBody
						{
							// Holds only the command name as one ASCII item. The 20-character
							// limit in the label is text, not a check.
							OrderPosition = 0,
							DataType = SecsValueType.AsciiString,
							Label = "RCMD (Remote Command: A, max 20 chars, printable ASCII)"
						}
					}
				});

				// S2F22 - Remote Command Acknowledge
				// Format: <B:1>
				templates.Add(new SECSMessageTemplate
				{
					Name = "S2F22",
					StreamNumber = 2,
					FunctionNumber = 22,
					Value = new List<SECSMessageTemplateBody>
					{
						new SECSMessageTemplateBody
						{
							// The acknowledge codes exist only in the label text; the stored
							// DataType is Binary.
							OrderPosition = 0,
							DataType = SecsValueType.Binary,
							Label = "CMDA (Command Acknowledge Code: B:1, 0=Completed, 1=NotExist, 2=CannotPerform, >2=EquipmentError)"
						}
					}
				});

				// S2F23 - Trace Initialize Send
				// Format: <L<TRID DSPER TOTSMP REPGSZ <L<SVID>>>>
				var s2f23TraceParams = new SECSMessageTemplateBody
				{
					OrderPosition = 0,
					DataType = SecsValueType.List,
					Label = "TraceParameters"
				};
				// S2F23 is stored flat: the List root at 0 and five items at positions 1 to 5.
				// They are TRID, DSPER, TOTSMP, REPGSZ and SVID, with no separate row for the
				// nested SVID list. Per its label, SVID accepts several IDs separated by commas.
				templates.Add(new SECSMessageTemplate
				{
					Name = "S2F23",
					StreamNumber = 2,
					FunctionNumber = 23,
					Value = new List<SECSMessageTemplateBody>
					{
						s2f23TraceParams,
						new SECSMessageTemplateBody
						{
							OrderPosition = 1,
							DataType = SecsValueType.U4,
							Label = "TRID (Trace ID: U4)",
							ParentId = null
						},
						new SECSMessageTemplateBody
						{
							OrderPosition = 2,
							DataType = SecsValueType.AsciiString,
							Label = "DSPER (Data sample period: A, typically HHMMSS)",
							ParentId = null
						},
						new SECSMessageTemplateBody
						{
							OrderPosition = 3,
							DataType = SecsValueType.U4,
							Label = "TOTSMP (Total samples: U4)",
							ParentId = null
						},
						new SECSMessageTemplateBody
						{
							OrderPosition = 4,
							DataType = SecsValueType.U4,
							Label = "REPGSZ (Report group size: U4)",
							ParentId = null
						},
						new SECSMessageTemplateBody
						{
							OrderPosition = 5,
							DataType = SecsValueType.U4,
							Label = "SVID (Status Variable ID: U4; comma-separated list supported)",
							ParentId = null
						}
					}
				});

				// S2F24 - Trace Initialize Acknowledge
				// Format: <B:1>
				templates.Add(new SECSMessageTemplate
				{
					Name = "S2F24",
					StreamNumber = 2,
					FunctionNumber = 24,
					Value = new List<SECSMessageTemplateBody>
					{
						new SECSMessageTemplateBody
						{
							OrderPosition = 0,
							DataType = SecsValueType.Binary,
							Label = "TIAACK (Trace Initialize Acknowledge Code: B:1, 0=OK, 1=TooManySVIDs, 2=NoMoreTraces, 3=InvalidPeriod, 4=UnknownSVID, 5=InvalidREPGSZ)"
						}
					}
				});

				// S2F29 - Equipment Constant Namelist Request
				// Format: <L((Optional) <A(Optional)>)>
				var s2f29List = new SECSMessageTemplateBody
				{
					OrderPosition = 0,
					DataType = SecsValueType.List,
					Label = "ECIDList"
				};
				// S2F29 has only its List root and no item rows.
				templates.Add(new SECSMessageTemplate
				{
					Name = "S2F29",
					StreamNumber = 2,
					FunctionNumber = 29,
					Value = new List<SECSMessageTemplateBody>
					{
						s2f29List
					}
				});

				// S2F30 - Equipment Constant Namelist
				// Format: <L<N<ECINFO>>>
				var s2f30List = new SECSMessageTemplateBody
				{
					OrderPosition = 0,
					DataType = SecsValueType.List,
					Label = "ConstantDefinitions"
				};
				// S2F30 likewise stores only the root; the entries of the constant list have no
				// rows of their own.
				templates.Add(new SECSMessageTemplate
				{
					Name = "S2F30",
					StreamNumber = 2,
					FunctionNumber = 30,
					Value = new List<SECSMessageTemplateBody>
					{
						s2f30List
					}
				});

				// S2F31 - Date and Time Set Request
				// Format: <A>
				templates.Add(new SECSMessageTemplate
				{
					Name = "S2F31",
					StreamNumber = 2,
					FunctionNumber = 31,
					Value = new List<SECSMessageTemplateBody>
					{
						new SECSMessageTemplateBody
						{
							OrderPosition = 0,
							DataType = SecsValueType.AsciiString,
							Label = "TIME (Time: A, 12/16/32 bytes based on TimeFormat EC)"
						}
					}
				});

				// S2F32 - Date and Time Set Acknowledge
				// Format: <B:1>
				templates.Add(new SECSMessageTemplate
				{
					Name = "S2F32",
					StreamNumber = 2,
					FunctionNumber = 32,
					Value = new List<SECSMessageTemplateBody>
					{
						new SECSMessageTemplateBody
						{
							OrderPosition = 0,
							DataType = SecsValueType.Binary,
							Label = "TIACK (Time Acknowledge Code: B:1, 0=OK, 1=Error)"
						}
					}
				});

				// S2F33 - Define Report
				// Format: <L<2 DATAID<U4> <L<RPTID<U4> <L<VID>>>>
				var s2f33List = new SECSMessageTemplateBody
				{
					OrderPosition = 0,
					DataType = SecsValueType.List,
					Label = "ReportDefinitions"
				};
				// The nested report and VID lists of S2F33 are flattened under one root into
				// DATAID at 1, RPTID at 2 and VID at 3. VID accepts a comma-separated list.
				templates.Add(new SECSMessageTemplate
				{
					Name = "S2F33",
					StreamNumber = 2,
					FunctionNumber = 33,
					Value = new List<SECSMessageTemplateBody>
					{
						s2f33List,
						new SECSMessageTemplateBody
						{
							OrderPosition = 1,
							DataType = SecsValueType.U4,
							Label = "DATAID (Data ID: U4)",
							ParentId = null
						},
						new SECSMessageTemplateBody
						{
							OrderPosition = 2,
							DataType = SecsValueType.U4,
							Label = "RPTID (Report Number: U4)",
							ParentId = null
						},
						new SECSMessageTemplateBody
						{
							OrderPosition = 3,
							DataType = SecsValueType.U4,
							Label = "VID (Variable ID: U4; comma-separated list supported)",
							ParentId = null
						}
					}
				});

				// S2F34 - Define Report Acknowledge
				// Format: <B:1>
				templates.Add(new SECSMessageTemplate
				{
					Name = "S2F34",
					StreamNumber = 2,
					FunctionNumber = 34,
					Value = new List<SECSMessageTemplateBody>
					{
						new SECSMessageTemplateBody
						{
							OrderPosition = 0,
							DataType = SecsValueType.Binary,
							Label = "DRACK (Define Report Acknowledge Code: B:1, 0=Accept, 1=InsufficientSpace, 2=InvalidFormat, 3=RPTIDAlreadyDefined, 4=VIDDoesNotExist)"
						}
					}
				});

				// S2F35 - Link Event Report
				// Format: <L<3 DATAID<U4> <L<CEID<U4> <L<RPTID<U4>>>>>
				var s2f35List = new SECSMessageTemplateBody
				{
					OrderPosition = 0,
					DataType = SecsValueType.List,
					Label = "EventLinks"
				};
				// S2F35 uses the same flat shape, with DATAID, CEID and RPTID at positions 1 to 3.
				// RPTID accepts a comma-separated list.
				templates.Add(new SECSMessageTemplate
				{
					Name = "S2F35",
					StreamNumber = 2,
					FunctionNumber = 35,
					Value = new List<SECSMessageTemplateBody>
					{
						s2f35List,
						new SECSMessageTemplateBody
						{
							OrderPosition = 1,
							DataType = SecsValueType.U4,
							Label = "DATAID (Data ID: U4)",
							ParentId = null
						},
						new SECSMessageTemplateBody
						{
							OrderPosition = 2,
							DataType = SecsValueType.U4,
							Label = "CEID (Collection Event ID: U4)",
							ParentId = null
						},
						new SECSMessageTemplateBody
						{
							OrderPosition = 3,
							DataType = SecsValueType.U4,
							Label = "RPTID (Report Number: U4; comma-separated list supported)",
							ParentId = null
						}
					}
				});

				// S2F36 - Link Event Report Acknowledge
				// Format: <B:1>
				templates.Add(new SECSMessageTemplate
				{
					Name = "S2F36",
					StreamNumber = 2,
					FunctionNumber = 36,
					Value = new List<SECSMessageTemplateBody>
					{
						new SECSMessageTemplateBody
						{
							OrderPosition = 0,
							DataType = SecsValueType.Binary,
							Label = "LRACK (Link Report Acknowledge Code: B:1, 0=Accept, 1=InsufficientSpace, 2=InvalidFormat, 3=CEIDLinkAlreadyDefined, 4=CEIDDoesNotExist, 5=DATAIDDoesNotExist)"
						}
					}
				});

				// S2F37 - Enable/Disable Event Report
				// Format: <L2[B(Boolean(1)), L(Event ID list)]>
				var s2f37List = new SECSMessageTemplateBody
				{
					OrderPosition = 0,
					DataType = SecsValueType.List,
					Label = "EnableDisableParameters"
				};
				// Two items sit under the root: the Bool CEED at 1 and the U4 CEID at 2. Per the
				// label, an empty CEID means all events.
				templates.Add(new SECSMessageTemplate
				{
					Name = "S2F37",
					StreamNumber = 2,
					FunctionNumber = 37,
					Value = new List<SECSMessageTemplateBody>
					{
						s2f37List,
						new SECSMessageTemplateBody
						{
							OrderPosition = 1,
							DataType = SecsValueType.Bool,
							Label = "CEED (TRUE=enable, FALSE=disable)",
							ParentId = null
						},
						new SECSMessageTemplateBody
						{
							OrderPosition = 2,
							DataType = SecsValueType.U4,
							Label = "CEID (Collection Event ID: U4; empty = all events)",
							ParentId = null
						}
					}
				});

				// S2F38 - Enable/Disable Event Report Acknowledge
				// Format: <B:1>
				templates.Add(new SECSMessageTemplate
				{
					Name = "S2F38",
					StreamNumber = 2,
					FunctionNumber = 38,
					Value = new List<SECSMessageTemplateBody>
					{
						new SECSMessageTemplateBody
						{
							OrderPosition = 0,
							DataType = SecsValueType.Binary,
							Label = "ERACK (Event Report Acknowledge Code: B:1, 0=Accept, 1=CEIDDoesNotExist, 2=CEIDNotLinked)"
						}
					}
				});

				// S2F41 - Host Command Send
				// Format: <L<2 RCMD<A> <L<CPN<A>=<CPV>>>>
				var s2f41List = new SECSMessageTemplateBody
				{
					OrderPosition = 0,
					DataType = SecsValueType.List,
					Label = "CommandParameters"
				};
				// The command name and its parameter pairs have no item rows; only the List root
				// is stored.
				templates.Add(new SECSMessageTemplate
				{
					Name = "S2F41",
					StreamNumber = 2,
					FunctionNumber = 41,
					Value = new List<SECSMessageTemplateBody>
					{
						s2f41List
					}
				});

				// S2F42 - Host Command Acknowledge
				// Format: <L2[<RCMD> <L<n<CPN> <CPV 0>>>]>
				var s2f42List = new SECSMessageTemplateBody
				{
					OrderPosition = 0,
					DataType = SecsValueType.List,
					Label = "AcknowledgeData"
				};
				// S2F42, like S2F41, is just a List root with nothing under it.
				templates.Add(new SECSMessageTemplate
				{
					Name = "S2F42",
					StreamNumber = 2,
					FunctionNumber = 42,
					Value = new List<SECSMessageTemplateBody>
					{
						s2f42List
					}
				});

				// All 23 templates and their body rows are added in one call and stored by the
				// save that follows.
				await context.SECSMessageTemplates.AddRangeAsync(templates);
				await context.SaveChangesAsync();

				// Wire L-item ParentId to the position 0 list root
				WireListParentIds(templates);
				// Wiring runs only after that first save, once the roots are stored. This second
				// save writes the ParentId values the wiring sets.
				await context.SaveChangesAsync();

				// With the full list built above, count is 23.
				return Ok(new { message = $"Successfully initialized {templates.Count} S2 templates", count = templates.Count });
			}
			catch (Exception ex)
			{
				// Failures return a 500 object with the exception message and stack trace. Earlier
				// SaveChangesAsync calls, such as the delete step's, are not undone here.
				return StatusCode(500, new { message = "Error initializing S2 templates", error = ex.Message, stackTrace = ex.StackTrace });
			}
		}
	}
}
