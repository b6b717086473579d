/*
 * Builds the cyclic process-data layout of an EtherCAT master configuration. CreateImage runs
 * Create, which sorts each slave's PDOs into sync-unit pairs per group. Allocate is a separate
 * call that assigns physical bit offsets in the input and output images, logical addresses,
 * datagrams, frames and cyclic tasks. Allocate handles pinned groups first, then auto groups, then
 * the status datagrams (AL status, DC time, DC time difference, mailbox state, trace data), and
 * finally patches command offsets, checks for overlaps, repacks frames and sizes the master sync
 * units and EtherCAT P data. Allocation state lives in private cursors (_phyInBitOffset,
 * _phyOutBitOffset, _logBitoffs, _frameBufBitlen, and the current task, frame and logical command)
 * that the helpers read and advance, so they only mean something during one Allocate run.
 * GenerateXml writes the sizes that Allocate sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Diagnostics;

namespace EcEniEngine
{
	/// <summary>
	/// One instance exists per device configuration. It is built through CreateImage, filled by
	/// Allocate, and can be adjusted afterwards by RecalcWkc.
	/// </summary>
	internal class EcDependencyProcessImage
	{
		/// <summary>
		/// Sizes are given in bytes, with matching Bitlen values in bits (bytes times 8). The
		/// allocator counts frame and image positions in bits, so it adds the Bitlen forms.
		/// </summary>
		public const uint EthernetHdrBytelen = 14;
		public const uint EthernetHdrBitlen = EthernetHdrBytelen * 8;
		public const uint EthernetVlanHdrBytelen = 4;
		public const uint EthernetVlanHdrBitlen = EthernetVlanHdrBytelen * 8;
		public const uint EthernetFramebufBytelen = 1536; // max ethernet frame len (needed for allnoshift)
		public const uint EthernetFramebufBitlen = EthernetFramebufBytelen * 8; // max ethernet frame (needed for allnoshift)
		public const uint EthernetFrameOverhead = 26;
		public const uint MinEthernetPacketSize = 72;
		public const uint EthernetMtuBytelen = 1500;
		public const uint EthernetMtuBitlen = EthernetMtuBytelen * 8;
		public const uint EcatHdrBytelen = 2;
		public const uint EcatHdrBitlen = EcatHdrBytelen * 8;
		public const uint EcatDgramHdrBytelen = 10;
		public const uint EcatDgramHdrBitlen = EcatDgramHdrBytelen * 8;
		public const uint EcatWkcBytelen = 2;
		public const uint EcatWkcBitlen = EcatWkcBytelen * 8;
		/// <summary>
		/// 1500 - 2 = 1498 bytes. IsFrameFull compares the running frame bit length against the bit
		/// form of this value, which is 11984.
		/// </summary>
		public const uint EcatMtuBytelen = EthernetMtuBytelen - EcatHdrBytelen; // max ethercat datagram len
		public const uint EcatMtuBitlen = EcatMtuBytelen * 8;
		/// <summary>
		/// These are the starting values of the logical bit cursor _logBitoffs: pinned groups begin
		/// at PdPinnedLogicalByteaddr and auto groups at PdAutoLogicalByteaddr.
		/// </summary>
		public const uint PdAutoLogicalByteaddr = 0x80000000;
		public const uint PdPinnedLogicalByteaddr = 0x40000000;
		public const uint PdMboxstateLogicalByteaddr = 0x09000000;
		public const uint DcRecvtimeBytelen = 4;
		public const uint DcSystemtimeDiffBytelen = 4;
		public const uint AlstatusBytelen = 2;

		public const uint LaddrDgramAlignment = 2048; // only applied to logical commands
		/// <summary>
		/// The mask is 2048*8-1 = 16383, so LaddrDgramAlign rounds the logical bit cursor up to a
		/// multiple of 16384 bits. For example, 20000 becomes 32768.
		/// </summary>
		public const uint LaddrDgramAlignmentBitmask = ((LaddrDgramAlignment * 8) - 1);
		public const uint LaddrFrameAlignment = 1048576;
		/// <summary>
		/// The mask is 8388607, so LaddrFrameAlign rounds the logical bit cursor up to a multiple
		/// of 8388608 bits (1048576 bytes) whenever FrameNew opens a frame.
		/// </summary>
		public const uint LaddrFrameAlignmentBitmask = ((LaddrFrameAlignment * 8) - 1);
		public const uint EthernetFrameMinimumSize = 84;

		/** Tx Rx configuration of a slave device. */
		public EcConfigDevice Configuration { get; set; }

		/// <summary>
		/// Holds every sync-unit pair of every group, appended by AddGroupToProcessImage in group
		/// order. LookupSyncUnit, the overlap check and the XML output all iterate this list.
		/// </summary>
		public List<EcDependencySyncUnitPair> SyncUnitPairs { get; set; }

		/// <summary>
		/// Running bit length of the datagrams placed in the current frame. FrameNew resets it to
		/// 0; FrameIncDgram, NewLogicalDgram and AllocateGroup grow it; IsFrameFull compares it
		/// against the frame limit.
		/// </summary>
		private uint _frameBufBitlen;

		/// <summary>
		/// Physical cursors, in bits, into the input and output images. Each status allocation
		/// advances the input cursor and copies it to the output cursor, while AllocateGroup can
		/// move the two apart for input-only or output-only pairs. The Max fields keep the highest
		/// positions reached, because pinned offsets can move the cursors backwards.
		/// </summary>
		private uint _phyInBitOffset; // Current phy input offset [b]
		private uint _phyMaxInBitOffset; // Max phy input offset [b]
		private uint _phyOutBitOffset; // Current phy output offset [b]
		private uint _phyMaxOutBitOffset; // Max phy output offset [b]

		/// <summary>
		/// Set from the Allocate argument. A value of 0 makes MakeCmdMboxState and
		/// AllocateMboxState skip the mailbox-state datagram.
		/// </summary>
		public uint MboxStateBitlen { get; set; }
		public uint MboxStateBitOffs { get; set; }
		/// <summary>
		/// 8 bytes when 64-bit system time is configured, else 4. It sets the size of every DC
		/// system-time slot and command.
		/// </summary>
		public uint DcSystemTimeBytelen { get { return (uint)(Configuration.Settings.Dc.SystemTime64Bit ? 8 : 4); } }
		/// <summary>
		/// Bit offsets that AllocateAndTerminateDgram assigns to the status datagrams.
		/// UpdateCmdOffsets turns them into byte offsets on the matching commands.
		/// </summary>
		public uint DcSystemTimeBitOffs1 { get; set; }
		public uint DcSystemTimeBitOffs2 { get; set; }
		public uint DcSystemTimeDifferenceOffs { get; set; }
		public uint DcRecvTimeOffs { get; set; }
		public uint AlStatusBitOffs { get; set; }
		public uint TraceDataBitOffs { get; set; }

		public uint ImageInByteSize { get; protected set; } // valid after Allocate()
		public uint ImageOutByteSize { get; protected set; } // valid after Allocate()

		public List<EcDependencyCyclicTask> CyclicTasks { get; set; }

		/// <summary>
		/// Logical address cursor in bits. Allocate resets it to the pinned or auto base;
		/// LaddrDgramAlign and LaddrFrameAlign pad it; each logical pair advances it by its
		/// alignment and length.
		/// </summary>
		private ulong _logBitoffs;
		/// <summary>
		/// Logical datagrams created since the last frame switch. AddLogicalCmdsToFrame emits them
		/// into _curFrame and clears the list; this happens when FrameNew closes a frame and once
		/// more after the auto groups.
		/// </summary>
		private readonly List<EcDependencyLogicalCommand> _curLogicalCommands = new List<EcDependencyLogicalCommand>();

		private EcDependencyCyclicTask _curCyclicTask;
		private EcDependencyCyclicTask _firstCyclicTask; // first cyclic task of current frame
		private EcDependencyFrame _curFrame;
		/// <summary>
		/// The open logical datagram that following pairs of the same command type join. It is null
		/// until the first logical pair, and being null forces a new datagram.
		/// </summary>
		private EcDependencyLogicalCommand _curLogicalCommand;


		/// <summary>
		/// Set by Create from the EWithProtocolHeaders and EWithVlanTag layout flags. When true,
		/// datagram headers, WKCs and frame alignment take space in the physical image, and the in
		/// and out cursors are kept equal.
		/// </summary>
		private bool _allocateWithHeaders;

		/// <summary>
		/// PhysAddr of the slave whose WKC increment was last counted in the open logical datagram.
		/// </summary>
		private uint _prevSlave = 0;

		public List<EcDependencyMasterSyncUnit> MasterSyncUnits { get; set; }
		public List<EcConfigDeviceSyncUnitPair> MasterSyncUnitPairs { get; set; }
		public EcDependencyEtherCatP EtherCatP { get; set; }

		/// <summary>
		/// Filled during Create by EcDependencyMasterSyncUnit.CreateSyncUnitGroups.
		/// PinnedSyncUnitGroups and AutoSyncUnitGroups split it by GroupSettings.PinGroup, and
		/// Allocate processes the pinned groups first.
		/// </summary>
		public List<EcSyncUnitGroup> AllSyncUnitGroups;
		public List<EcSyncUnitGroup> PinnedSyncUnitGroups;
		public List<EcSyncUnitGroup> AutoSyncUnitGroups;


		/// <summary>
		/// Only reachable through CreateImage. It starts with empty lists and copies the given
		/// pairs when a collection is passed.
		/// </summary>
		private EcDependencyProcessImage(EcConfigDevice cfg, IEnumerable<EcDependencySyncUnitPair> collection = null)
		{
			Configuration = cfg;
			CyclicTasks = new List<EcDependencyCyclicTask>();
			SyncUnitPairs = new List<EcDependencySyncUnitPair>();
			MasterSyncUnits = new List<EcDependencyMasterSyncUnit>();
			MasterSyncUnitPairs = new List<EcConfigDeviceSyncUnitPair>();
			EtherCatP = new EcDependencyEtherCatP();

			if (collection != null)
				SyncUnitPairs.AddRange(collection);
		}

		/* Align value to align with mask bits. */
		public static uint MaskAlignUp(uint value, uint mask)
		{
			// The mask must be of the form 2^n - 1. Example with mask 7: (13 + 7) & ~7 = 16, while
			// 16 stays 16.
			return (value + mask) & (uint)~mask;
		}

		/* Align value to align with mask bits. */
		public static ulong MaskAlignUp(ulong value, ulong mask)
		{
			return (value + mask) & ~mask;
		}

		/* Align bit length to be aligned with the next granularity. */
		public static uint AlignUp(uint value, uint alignment)
		{
			// A zero alignment returns the value unchanged rather than dividing by zero. Unlike
			// MaskAlignUp, the alignment need not be a power of two: AlignUp(13000, 12288) adds
			// 11576 to reach 24576.
			if (alignment == 0)
				return value;

			var mod = value % alignment;

			if (mod != 0)
				value += alignment - mod;

			return (value);
		}

		/* Align value to align with mask bits. */
		public static uint MaskAlignDown(uint value, uint mask)
		{
			// Clears the low mask bits; for example, 13 with mask 7 gives 8.
			return (value & ~mask);
		}

		/* Align value to align with mask bits. */
		public static ulong MaskAlignDown(ulong value, ulong mask)
		{
			return (value & ~mask);
		}

		public static uint ByteAlignUp(uint value)
		{
			// Rounds a bit count up to a whole byte; for example, 9 becomes 16.
			return MaskAlignUp(value, 7);
		}

		public static uint WordAlignUp(uint value)
		{
			// Rounds a bit count up to 16 bits; for example, 20 becomes 32.
			return MaskAlignUp(value, 15);
		}

		public static ulong ByteAlignUp(ulong value)
		{
			return MaskAlignUp(value, 7);
		}

		public static uint ByteAlignDown(uint value)
		{
			return MaskAlignDown(value, 7);
		}

		public static ulong ByteAlignDown(ulong value)
		{
			return MaskAlignDown(value, 7);
		}

		/// <remarks>
		/// Performs PD memory allocation
		/// If the allocation fails, e.g. because the available space can not be overflown, the result is false
		/// </remarks>
		public bool Allocate(uint mboxStateBitCnt)
		{
			// Returns false only when AllSyncUnitGroups is null; every other path returns true.
			// Each step leaves cursors that the next step reads, so the order must stay as
			// written: pinned groups, auto groups, trailing status datagrams, trace data, image
			// size, command offsets, overlap check, frame repacking.
			if (AllSyncUnitGroups == null)
				return false;

			MboxStateBitlen = mboxStateBitCnt;

			uint phyBitOffs = 0;
			// Opens cyclic task 0 and its first frame. phyBitOffs comes back byte aligned (and
			// frame aligned in header mode) and seeds all four physical cursors.
			CyclicTaskNew(ref phyBitOffs, 0);

			// Remembered so the trailing status datagrams land in this task's last frame even
			// after groups have opened later tasks.
			_firstCyclicTask = _curCyclicTask;

			_phyInBitOffset = phyBitOffs;
			_phyMaxInBitOffset = phyBitOffs;
			_phyOutBitOffset = phyBitOffs;
			_phyMaxOutBitOffset = phyBitOffs;

			/* We need to allocate status variables first to get static offsets for them!
			 * Status will be read in each frame.
			 * If we cause an overflow by this, the result is also false */
			if (_allocateWithHeaders)
			{
				// In header mode with AddDcCommandsBeforeProcessDataCommands, the DC time and
				// mailbox-state datagrams are created and allocated now. Otherwise they wait until
				// after the groups.
				if (EcEniEngineDefaults.AddDcCommandsBeforeProcessDataCommands)
				{
					MakeCmdsDcTime();
					AllocateDcTime();

					MakeCmdMboxState();
					AllocateMboxState();
				}
			}
			else
			{
				// Without headers, the status commands are only created here, at the front of the
				// first frame; their image space is reserved after the process data. AL status
				// moves to the end of the frame when EBrdAlStatusLastCmd is set.
				if (!Configuration.Settings.IsProcessImageLayoutFeatureSet(EcConfigDeviceSettings.EProcessImageLayout.EBrdAlStatusLastCmd))
					MakeCmdAlStatus();
				MakeCmdsDcTime();
				MakeCmdDcTimeDiff();
				MakeCmdMboxState();
			}

			// Pinned groups use their own logical base. lastState lets the code detect afterwards
			// whether any logical bits were placed.
			_logBitoffs = PdPinnedLogicalByteaddr;

			var lastState = _logBitoffs;
			// Release builds do not check this assert, which expects header mode to be used
			// without pinned groups.
			Debug.Assert(_allocateWithHeaders == false || PinnedSyncUnitGroups.Count == 0);
			foreach (var group in PinnedSyncUnitGroups)
			{
				// A pinned group moves the physical cursors to its configured byte offset times 8.
				// This is done separately for inputs and outputs (only for directions
				// GetPinnedOffset reports) or to one shared offset. For example, PdiOffset 100
				// puts both cursors at bit 800.
				if (group.GroupSettings.UseSeperateInOutOffset)
				{
					if (group.GetPinnedOffset(EcPdoType.EInput) != null)
					{
						Debug.Assert(group.GroupSettings.PdiInOffset != null);
						_phyInBitOffset = group.GroupSettings.PdiInOffset.Value * 8;
					}
					if (group.GetPinnedOffset(EcPdoType.EOutput) != null)
					{
						Debug.Assert(group.GroupSettings.PdiOutOffset != null);
						_phyOutBitOffset = group.GroupSettings.PdiOutOffset.Value * 8;
					}
				}
				else
				{
					_phyInBitOffset = group.GroupSettings.PdiOffset * 8;
					_phyOutBitOffset = _phyInBitOffset;
				}
				AllocateGroup(group);

				// The cursors may have jumped back to a lower pinned offset, so the high-water
				// marks are kept separately.
				_phyMaxInBitOffset = Math.Max(_phyInBitOffset, _phyMaxInBitOffset);
				_phyMaxOutBitOffset = Math.Max(_phyOutBitOffset, _phyMaxOutBitOffset);
			}

			// If any logical data was placed, the WKC of the last open logical datagram is counted
			// into the frame buffer and both cursors are rounded up to whole bytes.
			if (_logBitoffs != lastState) // -> something has been added
			{
				_frameBufBitlen = ByteAlignUp(_frameBufBitlen) + EcatWkcBitlen;
				_phyInBitOffset = ByteAlignUp(_phyInBitOffset);
				_phyOutBitOffset = ByteAlignUp(_phyOutBitOffset);
			}

			_phyMaxInBitOffset = Math.Max(_phyInBitOffset, _phyMaxInBitOffset);
			_phyMaxOutBitOffset = Math.Max(_phyOutBitOffset, _phyMaxOutBitOffset);
			// Auto groups start after the highest position any pinned group reached, rounded up to
			// a byte.
			_phyInBitOffset = ByteAlignUp(_phyMaxInBitOffset);
			_phyOutBitOffset = ByteAlignUp(_phyMaxOutBitOffset);

			// Auto groups restart the logical cursor at the auto base.
			_logBitoffs = PdAutoLogicalByteaddr;
			lastState = _logBitoffs;
			/*** EtherCAT Slaves, which do not require an individual address space ***/
			foreach (var su in AutoSyncUnitGroups)
			{
				AllocateGroup(su);
			}

			if (_logBitoffs != lastState) // -> something has been added
			{
				_frameBufBitlen = ByteAlignUp(_frameBufBitlen) + EcatWkcBitlen;
				_phyInBitOffset = ByteAlignUp(_phyInBitOffset);
				_phyOutBitOffset = ByteAlignUp(_phyOutBitOffset);

				// In header mode the physical image also holds that final WKC, so both cursors
				// skip 16 bits.
				if (_allocateWithHeaders)
				{
					Debug.Assert(_phyInBitOffset == _phyOutBitOffset); // for allnoshift, we assume that pdi in and pdo out are at same offset!
					_phyInBitOffset += EcatWkcBitlen;
					_phyOutBitOffset += EcatWkcBitlen;
				}
			}

			// Emits the logical datagrams still pending from the auto groups into the current
			// frame.
			AddLogicalCmdsToFrame();

			_phyInBitOffset = ByteAlignUp(_phyInBitOffset);
			_phyOutBitOffset = ByteAlignUp(_phyOutBitOffset);
			// sent status-request cmds +  mbox-state transfer
			_curCyclicTask = _firstCyclicTask;
			_curFrame = _firstCyclicTask.Frames.LastOrDefault();

			// From here on, inputs and outputs share one cursor, which starts after whichever
			// image is longer.
			var phyBitOffset = Math.Max(_phyInBitOffset, _phyOutBitOffset);
			_phyInBitOffset = phyBitOffset;
			_phyOutBitOffset = phyBitOffset;

			// Header mode creates and allocates each status datagram together, so commands and
			// image slots follow the same order. The DC datagrams come here only if they were not
			// placed first.
			if (_allocateWithHeaders)
			{
				if (!EcEniEngineDefaults.AddDcCommandsBeforeProcessDataCommands)
				{
					MakeCmdsDcTime();
					AllocateDcTime();

					MakeCmdMboxState();
					AllocateMboxState();
				}

				MakeCmdDcTimeDiff();
				AllocateDcTimeDiff();

				MakeCmdAlStatus();
				AllocateAlStatus();
			}
			else
			{
				// Without headers the commands already exist, apart from a last-position AL
				// status. Only the image slots are reserved now: AL status, DC difference, DC
				// time, then mailbox state.
				if (Configuration.Settings.IsProcessImageLayoutFeatureSet(EcConfigDeviceSettings.EProcessImageLayout.EBrdAlStatusLastCmd))
					MakeCmdAlStatus();

				AllocateAlStatus();
				AllocateDcTimeDiff();
				AllocateDcTime();
				AllocateMboxState();
			}

			// Trace variables are laid out from the current output cursor. A nonzero byte length
			// adds one datagram and its image space.
			var traceDataByteLen = GenerateTraceVariables(_phyOutBitOffset);
			if (traceDataByteLen != 0)
			{
				MakeCmdTraceData(traceDataByteLen);
				AllocateTraceData(traceDataByteLen);
			}

			Debug.Assert(_phyInBitOffset == _phyOutBitOffset); // for allnoshift, we assume that pdi and pdo are at same offset!
			Debug.Assert(_phyInBitOffset % 8 == 0); // We only support byte offsets

			// Example: a final cursor of 13600 bits gives 1700 bytes, which frame alignment rounds
			// up to 3072, two 1536-byte buffers.
			ImageInByteSize = _phyInBitOffset / 8;

			/* A new ethernet package is used after one ethernet frame buffer (default=1536). If the next frame starts in
			 * this buffer, we need to move it. Otherwise the calculation of the packet size would be wrong. */
			if (Configuration.Settings.ProcessImageFrameAlign || _allocateWithHeaders)
			{
				ImageInByteSize = AlignUp(ImageInByteSize, EthernetFramebufBytelen);
			}

			_phyOutBitOffset = _phyInBitOffset;

			// The input and output images always get the same size.
			ImageOutByteSize = ImageInByteSize;

			// Must follow the status allocations, because it converts their final bit offsets into
			// command byte offsets and recomputes every frame length.
			UpdateCmdOffsets();

			// This step only raises notifications and leaves the layout unchanged.
			CheckOverlappingOffsets();

			// For each task with several frames, a frame's size is the sum over its commands of 12
			// bytes of header and WKC plus the data. CorrectCommandSize is repeated in two cases:
			// when any frame exceeds 1498 bytes, or when the spare room of all earlier frames
			// could hold the last frame plus 12 bytes per earlier frame.
			if (!Configuration.Settings.IsProcessImageLayoutFeatureSet(EcConfigDeviceSettings.EProcessImageLayout.EDisableCommandSplitting))
			{
				foreach (var cyclicTask in CyclicTasks)
				{
					//Create Frames where the actual Frame size is less than 1500 Bytes so that more Commands fit into one Cyclic Frame
					if (cyclicTask.Frames.Count <= 1)
						continue;

					long remainingFrameSpace = 0;
					for (int i = 1; i <= cyclicTask.Frames.Count; i++)
					{
						long frameSize = 0;
						foreach (var command in cyclicTask.Frames[i - 1].Commands)
						{
							frameSize += EcatDgramHdrBytelen + EcatWkcBytelen;
							frameSize += command.DataLength;
						}

						if (frameSize > EcatMtuBytelen)
						{
							// CorrectCommandSize returns false after each move or split, so the
							// empty loop body repeats it until a pass changes nothing.
							while (!CorrectCommandSize(cyclicTask))
							{
							}
							break;
						}

						if (i == cyclicTask.Frames.Count)
						{
							//The Calculating of the required remaining free Space is used to avoid too much check when the Commands are already optimized
							frameSize += (EcatDgramHdrBytelen + EcatWkcBytelen) * (cyclicTask.Frames.Count - 1); //Calculate the de-/encapsulating Overhead for all last Commands to Frame, because could be come required from a previous Frame to this frame
							// Example with two frames of 1000 and 300 bytes: the first frame's 498
							// spare bytes cover 300 + 12, so commands are pulled forward.
							if (remainingFrameSpace >= frameSize) //If there is enough remaining Frame space move the Commands into the previous Frames
							{
								while (!CorrectCommandSize(cyclicTask))
								{
								}
								break;
							}
						}
						else
						{
							remainingFrameSpace += EcatMtuBytelen - frameSize;
						}
					}
				}

				// Removes at most one empty frame per task. The break also ends the enumeration
				// right after the list changes.
				foreach (var cyclicTask in CyclicTasks)
				{
					foreach (var frame in cyclicTask.Frames)
					{
						if (frame.Commands.Count != 0)
							continue;

						cyclicTask.Frames.Remove(frame);
						break;
					}
				}
			}

			// These sizes depend on the final frame layout, so they are computed last.
			EcDependencyMasterSyncUnit.CalculateSize(this);

			EtherCatP.Calculate(this);

			return true;
		}

		public void RecalcWkc()
		{
			// Recomputes the expected working counter of each logical process-data command: LRD
			// counts readers, LWR counts writers, LRW counts readers plus twice the writers. For
			// example, 3 reading and 2 writing slaves give 3 + 4 = 7. Other commands keep their
			// Cnt.
			foreach (var task in CyclicTasks)
			{
				foreach (var frame in task.Frames)
				{
					foreach (var cmd in frame.Commands)
					{
						if (cmd.CmdId != ECmdId.EPdLogical)
							continue;

						var wkc = 0;
						switch (cmd.Cmd)
						{
							case EcCommandType.ELrd:
								wkc += CalculateWkc(cmd, read: true);
								cmd.Cnt = wkc;
								break;

							case EcCommandType.ELwr:
								wkc += CalculateWkc(cmd, read: false);
								cmd.Cnt = wkc;
								break;

							case EcCommandType.ELrw:
								wkc += CalculateWkc(cmd, read: true);
								wkc += CalculateWkc(cmd, read: false) * 2;
								cmd.Cnt = wkc;
								break;
						}
					}
				}
			}
		}

		private int CalculateWkc(EcDependencyCommand cmd, bool read)
		{
			var wkc = 0;
			// Counts slaves that have an FPWR init command passing the Ado test whose data
			// describes a range overlapping Addr..Addr+DataLength. The range start is
			// little-endian bytes 0-3 and its length bytes 4-5. A zero byte 12 skips the entry;
			// bit 0 of byte 11 counts for read, bit 1 for write.
			foreach (var slave in Configuration.Slaves)
			{
				foreach (var initCommand in slave.Dependency.InitCommands)
				{
					if (initCommand.Cmd != EcCommandType.EFpwr)
						continue;

					// EthernetFramebufBytelen (1536 = 0x600) serves as the mask here: both of
					// those bits must be set and the low four bits clear. So 0x600 and 0x610 pass,
					// and 0x608 does not.
					if ((initCommand.Ado & EthernetFramebufBytelen) == EthernetFramebufBytelen &&
						(initCommand.Ado & 15) == 0)
					{
						// Example: a range starting at 0x1000 with length 4 overlaps a command at
						// 0x1003 but not one starting at 0x1004.
						var esccAddr = initCommand.Data[0] | (initCommand.Data[1] << 8) | (initCommand.Data[2] << 16) | (initCommand.Data[3] << 24);
						var esccLen = initCommand.Data[4] | (initCommand.Data[5] << 8);

						// An overlap counts only when the ranges share at least one byte, because
						// both comparisons are exclusive.
						if (esccLen != 0 &&
							cmd.Addr < (esccAddr + esccLen) &&
							(cmd.Addr + cmd.DataLength) > esccAddr)
						{
							if (initCommand.Data[12] == 0)
							{
								continue;
							}

							if (read && ((initCommand.Data[11] & 1) == 1))
							{
								wkc++;
								// The break stops scanning this slave's init commands, so a slave
								// adds at most one per call.
								break;
							}

							if (!read && ((initCommand.Data[11] & 2) == 2))
							{
								wkc++;
								break;
							}
						}
					}
				}
			}

			return wkc;
		}

		private bool CorrectCommandSize(EcDependencyCyclicTask cyclicTask)
		{
			// Each pass finds the first frame with room for another 12-byte datagram overhead
			// below 1498 bytes (1470 with EtherTypeUdp) and lets MoveCmdFromNextFrame pull from
			// the following frame. Returns true for a single frame or no frame with room;
			// otherwise returns the move result, where false means something moved. For example, a
			// 1400-byte frame leaves 1498 - 1412 = 86 bytes.
			int maxFrameCommandsSize = (int)(EthernetMtuBytelen - EcatHdrBytelen);

			if (Configuration.Settings.EtherTypeUdp)
			{
				maxFrameCommandsSize -= 28;
			}

			var frameNumber = 0;

			if (cyclicTask.Frames.Count <= 1)
				return true;

			foreach (var frame in cyclicTask.Frames)
			{
				uint framesize = 0;
				frameNumber++;

				foreach (var command in frame.Commands)
				{
					framesize += EcatDgramHdrBytelen + EcatWkcBytelen; //Additional Overhead for every Command
					framesize += command.DataLength;
				}

				if (framesize + EcatDgramHdrBytelen + EcatWkcBytelen < maxFrameCommandsSize)
				{
					long remainingFramesize = maxFrameCommandsSize - (framesize + EcatDgramHdrBytelen + EcatWkcBytelen);
					return MoveCmdFromNextFrame(cyclicTask, frameNumber - 1, (uint)remainingFramesize);
				}
			}

			return true;
		}

		private bool MoveCmdFromNextFrame(EcDependencyCyclicTask cyclicTask, int frameNumber, uint remainingFrameSize)
		{
			// Takes the next frame's first command. If it fits, it moves whole. If it does not fit
			// and is LRD, LRW or LWR, a copy carrying remainingFrameSize bytes is appended here,
			// and the original keeps the rest with Addr, InputOffs and OutputOffs advanced.
			// Returns true when nothing moved. For example, 86 free bytes and a 200-byte LRW leave
			// a 114-byte command at Addr + 86.
			if (cyclicTask.Frames.Count <= frameNumber + 1)
				return true;

			if (cyclicTask.Frames[frameNumber + 1].Commands.Count == 0)
				return true;

			if (remainingFrameSize >= cyclicTask.Frames[frameNumber + 1].Commands[0].DataLength)
			{
				cyclicTask.Frames[frameNumber].Commands.Add(cyclicTask.Frames[frameNumber + 1].Commands[0]);
				cyclicTask.Frames[frameNumber + 1].Commands.Remove(cyclicTask.Frames[frameNumber + 1].Commands[0]);

				return false;
			}
			else if (remainingFrameSize < cyclicTask.Frames[frameNumber + 1].Commands[0].DataLength &&
					 (cyclicTask.Frames[frameNumber + 1].Commands[0].Cmd == EcCommandType.ELrd ||
					  cyclicTask.Frames[frameNumber + 1].Commands[0].Cmd == EcCommandType.ELrw ||
					  cyclicTask.Frames[frameNumber + 1].Commands[0].Cmd == EcCommandType.ELwr))
			{
				var c = cyclicTask.Frames[frameNumber + 1].Commands[0];

				var command = new EcDependencyCommand
				{
					SuPairs = c.SuPairs,
					InputOffs = c.InputOffs,
					OutputOffs = c.OutputOffs,
					Cmd = c.Cmd,
					State = c.State,
					Comment = c.Comment,
					Addr = c.Addr,
					DataLength = remainingFrameSize,
					CmdId = c.CmdId,
					Ado = c.Ado,
					Adp = c.Adp
				};

				cyclicTask.Frames[frameNumber].Commands.Add(command);

				cyclicTask.Frames[frameNumber + 1].Commands[0].DataLength = cyclicTask.Frames[frameNumber + 1].Commands[0].DataLength - remainingFrameSize;
				cyclicTask.Frames[frameNumber + 1].Commands[0].Addr = cyclicTask.Frames[frameNumber + 1].Commands[0].Addr + remainingFrameSize;
				cyclicTask.Frames[frameNumber + 1].Commands[0].InputOffs = cyclicTask.Frames[frameNumber + 1].Commands[0].InputOffs + remainingFrameSize;
				cyclicTask.Frames[frameNumber + 1].Commands[0].OutputOffs = cyclicTask.Frames[frameNumber + 1].Commands[0].OutputOffs + remainingFrameSize;

				// 1500 - 2 - 10 - 2 = 1486 bytes is the longest payload kept in one frame here. A
				// longer remainder is cut again by SplitCommand.
				if (cyclicTask.Frames[frameNumber + 1].Commands[0].DataLength > (EcatMtuBytelen - EcatHdrBytelen - EcatDgramHdrBytelen - EcatWkcBytelen))
				{
					//If the moved Command is bigger then 1486 Bytes the Command needs to be split again
					SplitCommand(cyclicTask.Frames, frameNumber, cyclicTask);
				}

				return false;
			}

			return true;
		}

		private void SplitCommand(List<EcDependencyFrame> frame, int frameNumber, EcDependencyCyclicTask cyclicTask)
		{
			// Cuts the first command of frame frameNumber + 1 to 1486 bytes and puts the rest into
			// a new frame, with Addr and offsets advanced by 1486. The frame parameter is the
			// task's own frame list. For example, 3500 bytes become 1486 plus 2014, and the loop
			// then splits the 2014 into 1486 and 528.
			uint secondCommandDataSize = frame[frameNumber + 1].Commands[0].DataLength - (EcatMtuBytelen - EcatHdrBytelen - EcatDgramHdrBytelen - EcatWkcBytelen);
			frame[frameNumber + 1].Commands[0].DataLength = (EcatMtuBytelen - EcatHdrBytelen - EcatDgramHdrBytelen - EcatWkcBytelen);

			var nextFrame = new EcDependencyFrame(this);

			var c = frame[frameNumber + 1].Commands[0];
			var secondCommand = new EcDependencyCommand
			{
				SuPairs = c.SuPairs,
				Cmd = c.Cmd,
				State = c.State,
				Comment = c.Comment,
				Addr = c.Addr + c.DataLength,
				DataLength = secondCommandDataSize,
				Ado = c.Ado,
				Adp = c.Adp,
				CmdId = c.CmdId,
				InputOffs = c.InputOffs + c.DataLength,
				OutputOffs = c.OutputOffs + c.DataLength
			};

			nextFrame.Commands.Add(secondCommand);

			// IndexOf(frame[frameNumber]) + 2 is the position just after frame frameNumber + 1.
			cyclicTask.Frames.Insert(cyclicTask.Frames.IndexOf(frame[frameNumber]) + 2, nextFrame);

			// Each recursive call shortens secondCommand to 1486 bytes and moves the rest one
			// frame further, so this loop body runs at most once.
			while (secondCommand.DataLength > (EcatMtuBytelen - EcatHdrBytelen - EcatDgramHdrBytelen - EcatWkcBytelen))
			{
				SplitCommand(frame, cyclicTask.Frames.IndexOf(nextFrame) - 1, cyclicTask);
			}
		}

		/* allocate dc time difference register for all slaves */
		private void MakeCmdDcTimeDiff()
		{
			// Added only when a DC slave exists and SyncWindowMonitoring is on. The fullness test
			// uses a 32-bit payload; a full frame makes FrameNew advance the input cursor.
			var dependency = Configuration.Dependency;

			if (dependency.FirstDcEnabledSlave == null || Configuration.Settings.Dc.SyncWindowMonitoring == false)
				return;

			if (IsFrameFull(EthernetVlanHdrBitlen, newDgram: true))
			{
				FrameNew(ref _phyInBitOffset);
			}

			dependency.CreateDcBrdCmd(_curFrame);
			FrameIncDgram(DcSystemtimeDiffBytelen);

			return;
		}

		/* Allocate AL status register for all slaves. */
		private void MakeCmdAlStatus()
		{
			var dependency = Configuration.Dependency;

			// A full frame is closed first. FrameIncDgram then counts 10 + 2 + 2 bytes for the AL
			// status read.
			if (IsFrameFull(AlstatusBytelen * 8, newDgram: true))
				FrameNew(ref _phyInBitOffset);

			dependency.CreateReadAlStatusCmd(_curFrame);

			FrameIncDgram(AlstatusBytelen);

			return;
		}

		private void MakeCmdMboxState()
		{
			if (MboxStateBitlen == 0)
				return;

			// Example: 20 mailbox-state bits give 4 bytes with WordAlignEthercatDatagrams and 3
			// bytes without. AllocateMboxState and UpdateCmdOffsets compute the same length.
			var mboxStateBytelen = ((Configuration.Settings.WordAlignEthercatDatagrams) ? WordAlignUp(MboxStateBitlen) : ByteAlignUp(MboxStateBitlen)) / 8;

			/* All Sms are cleared at once */
			var dependency = Configuration.Dependency;

			if (IsFrameFull(mboxStateBytelen * 8, newDgram: true))
			{
				FrameNew(ref _phyInBitOffset);
			}

			dependency.CreateMboxstateCmd(_curFrame);
			FrameIncDgram(mboxStateBytelen);

			return;
		}

		void MakeCmdsDcTime()
		{
			var dependency = Configuration.Dependency;

			if (dependency.FirstDcEnabledSlave == null)
				return;

			/* If the first slave supports 64-bit system time, add additional cmd for 2nd "read".
			 * We won't use it for slaves supporting only 32-bit system time */

			/* Allocate FRMW(system_time) + APRD(system_time). If distributed clock activated, we also add BWR(system_time) and APWR(system_time) */

			var dcModeBusShift = Configuration.Settings.Dc.DcMode == EcConfigDeviceDcSettings.EDcMode.EDcModeBusShift;
			var dcModeExternalSync = Configuration.Settings.Dc.DcMode == EcConfigDeviceDcSettings.EDcMode.EDcModeExternalSync;

			uint dcBytelen;
			// Example: 64-bit system time in bus-shift mode with the NOP kept tests 4 + 8 + 8 = 20
			// bytes. The datagrams are then created in NOP, ARMW, APWR order; external-sync mode
			// adds an APWR and an external-flag datagram of DcSystemTimeBytelen each.
			if (!Configuration.Settings.RemoveDcNopCommand)
				dcBytelen = DcRecvtimeBytelen + DcSystemTimeBytelen + (uint)(dcModeBusShift ? DcSystemTimeBytelen : 0);
			else
				dcBytelen = DcSystemTimeBytelen + (uint)(dcModeBusShift ? DcSystemTimeBytelen : 0);

			if (IsFrameFull(dcBytelen * 8, newDgram: true))
			{
				FrameNew(ref _phyInBitOffset);
			}

			if (!Configuration.Settings.RemoveDcNopCommand)
			{
				dependency.CreateDcNopCmd(_curFrame);
				FrameIncDgram(DcRecvtimeBytelen);
			}

			dependency.CreateDcArmwCmd(_curFrame);
			FrameIncDgram(DcSystemTimeBytelen);

			if (dcModeBusShift)
			{
				dependency.CreateDcApwrCmd(_curFrame);
				FrameIncDgram(DcSystemTimeBytelen);
			}

			if (dcModeExternalSync)
			{
				dependency.CreateDcApwrCmd(_curFrame);
				FrameIncDgram(DcSystemTimeBytelen);
				dependency.CreateExternalFlag(_curFrame);
				FrameIncDgram(DcSystemTimeBytelen);
			}

			return;
		}

		void MakeCmdTraceData(uint traceDataByteLen)
		{
			var dependency = Configuration.Dependency;

			// One trace-data datagram carries all trace variables; a full frame is closed first.
			if (IsFrameFull(traceDataByteLen * 8, newDgram: true))
			{
				FrameNew(ref _phyInBitOffset);
			}

			dependency.CreateTraceDataCmd(_curFrame, traceDataByteLen);
			FrameIncDgram(traceDataByteLen);

			return;
		}

		void SyncInToOut()
		{
			// Status slots are shared by both images, so the output cursor follows the input
			// cursor after each one.
			_phyOutBitOffset = _phyInBitOffset;
		}

		public uint GetByteOffset(uint offset)
		{
			// Truncates a bit offset to whole bytes and, in header mode, subtracts 10 more. For
			// example, bit 1000 gives byte 125, or 115 with headers.
			return ByteAlignDown(offset) / 8 - (_allocateWithHeaders ? 10U : 0U);
		}

		uint AllocateAndTerminateDgram(ref uint bitOffset, uint payloadBytelen)
		{
			// Reserves one datagram's payload at bitOffset and returns where the payload starts.
			// In header mode, bitOffset 100 rounds to 104, the 80-bit header puts the payload at
			// 184, a 2-byte payload ends at 200, and the WKC at 216. Without headers, 100 is
			// returned unaligned and the cursor becomes 120.
			if (_allocateWithHeaders)
			{
				bitOffset = ByteAlignUp(bitOffset);
				bitOffset += EcatDgramHdrBitlen; // Allocate ethercat datagram header
			}

			var payloadBitOffset = bitOffset; // Offset in image after header

			bitOffset = ByteAlignUp(bitOffset + payloadBytelen * 8);

			/* Allocate ethercat WKC - Never align WKC to words: allnoshift is always byte aligned */
			// Only byte-align!
			if (_allocateWithHeaders)
				bitOffset += EcatWkcBitlen;

			return payloadBitOffset;
		}

		void AllocateMboxState()
		{
			if (MboxStateBitlen == 0)
				return;

			var mboxStateBytelen = ((Configuration.Settings.WordAlignEthercatDatagrams) ? WordAlignUp(MboxStateBitlen) : ByteAlignUp(MboxStateBitlen)) / 8;

			MboxStateBitOffs = AllocateAndTerminateDgram(ref _phyInBitOffset, mboxStateBytelen);

			SyncInToOut();
		}

		private void AllocateAlStatus()
		{
			AlStatusBitOffs = AllocateAndTerminateDgram(ref _phyInBitOffset, AlstatusBytelen);
			SyncInToOut();
		}

		void AllocateDcTime()
		{
			var dependency = Configuration.Dependency;

			if (dependency.FirstDcEnabledSlave == null)
				return;

			/* If the first slave supports 64-bit system time, add additional cmd for 2nd "read".
			 * We won't use it for slaves supporting only 32-bit system time */

			/* Allocate FRMW(system_time) + APRD(system_time). If distributed clock activated, we also add BWR(system_time) and APWR(system_time) */
			var dcModeBusShift = Configuration.Settings.Dc.DcMode == EcConfigDeviceDcSettings.EDcMode.EDcModeBusShift;
			var dcModeExtSync = Configuration.Settings.Dc.DcMode == EcConfigDeviceDcSettings.EDcMode.EDcModeExternalSync;

			// Slots are reserved in this order: NOP receive time, first system time, then a second
			// system time in bus-shift and external-sync modes.
			if (!Configuration.Settings.RemoveDcNopCommand)
				DcRecvTimeOffs = AllocateAndTerminateDgram(ref _phyInBitOffset, DcRecvtimeBytelen);

			DcSystemTimeBitOffs1 = AllocateAndTerminateDgram(ref _phyInBitOffset, DcSystemTimeBytelen);

			/* Read of SW */
			if (dcModeBusShift || dcModeExtSync)
			{
				DcSystemTimeBitOffs2 = AllocateAndTerminateDgram(ref _phyInBitOffset, DcSystemTimeBytelen);
			}

			SyncInToOut();

			return;
		}

		void AllocateDcTimeDiff()
		{
			var dependency = Configuration.Dependency;

			if (dependency.FirstDcEnabledSlave == null || Configuration.Settings.Dc.SyncWindowMonitoring == false)
				return;

			DcSystemTimeDifferenceOffs = AllocateAndTerminateDgram(ref _phyInBitOffset, DcSystemtimeDiffBytelen);
			SyncInToOut();

			return;
		}

		void AllocateTraceData(uint traceDataByteLen)
		{
			TraceDataBitOffs = AllocateAndTerminateDgram(ref _phyInBitOffset, traceDataByteLen);

			SyncInToOut();
		}

		void UpdateCmdOffsets()
		{
			foreach (var task in CyclicTasks)
			{
				foreach (var frame in task.Frames)
				{
					// frameSize starts at the 2-byte EtherCAT header and adds 10 + DataLength + 2
					// per command. For example, an AL status and a 100-byte logical command give 2
					// + 14 + 112 = 128 bytes.
					var frameSize = EcatHdrBytelen;

					foreach (var command in frame.Commands)
					{
						switch (command.CmdId)
						{
							case ECmdId.EDcRecvTime:
								command.InputOffs = GetByteOffset(DcRecvTimeOffs);
								break;

							case ECmdId.EDcSystemTime1:
								command.InputOffs = GetByteOffset(DcSystemTimeBitOffs1);
								command.DataLength = DcSystemTimeBytelen;
								break;

							case ECmdId.EDcSystemTime2:
								command.InputOffs = GetByteOffset(DcSystemTimeBitOffs2);
								command.DataLength = DcSystemTimeBytelen;
								break;

							case ECmdId.EDcSystemTimeDifference:
								command.InputOffs = GetByteOffset(DcSystemTimeDifferenceOffs);
								break;

							case ECmdId.EMboxState:
								command.InputOffs = GetByteOffset(MboxStateBitOffs);
								command.DataLength = ((Configuration.Settings.WordAlignEthercatDatagrams) ? WordAlignUp(MboxStateBitlen) : ByteAlignUp(MboxStateBitlen)) / 8;
								break;

							case ECmdId.EAlStatus:
								command.InputOffs = GetByteOffset(AlStatusBitOffs);
								break;

							case ECmdId.ETraceData:
								command.InputOffs = GetByteOffset(TraceDataBitOffs);
								break;
						}

						// Every command, status or not, ends with OutputOffs equal to its
						// InputOffs.
						command.OutputOffs = command.InputOffs;

						frameSize += EcatDgramHdrBytelen + command.DataLength + EcatWkcBytelen;
					}

					frame.Length = frameSize;
				}
			}
		}

		private void CyclicTaskNew(ref uint phyBitOffset, uint cyclicTaskIdx)
		{
			// An index past the configured tasks passes a null task configuration. The new task is
			// registered in CyclicTasks, becomes current, and gets its first frame at
			// phyBitOffset.
			EcConfigDeviceCyclicTask task = null;
			if (cyclicTaskIdx < Configuration.Settings.CyclicTasks.Count)
				task = Configuration.Settings.CyclicTasks[(int)cyclicTaskIdx];

			_curCyclicTask = new EcDependencyCyclicTask(Configuration, task);
			CyclicTasks.Add(_curCyclicTask);

			FrameNew(ref phyBitOffset);
		}

		private void FrameNew(ref uint phyBitOffset)
		{
			// Starts an empty frame buffer and rounds the cursor to a whole byte.
			_frameBufBitlen = 0;

			phyBitOffset = ByteAlignUp(phyBitOffset);

			/* In allnoshift mode, the maximum frame size is extended to 1536 Byte. If a new frame is created,
			 * the last frame should be 1536 Byte in size and the frame bit length should be extended.
			 * This does not apply if partial frames are in use. */
			if (_allocateWithHeaders)
			{
				// Example: a cursor at 13000 bits moves to 24576, the next 1536-byte boundary; the
				// two layout flags then add 128 and 32 bits.
				if (Configuration.Settings.IsProcessImageLayoutFeatureSet(EcConfigDeviceSettings.EProcessImageLayout.ENoFrameAlignment) == false)
					phyBitOffset = AlignUp(phyBitOffset, EthernetFramebufBitlen);

				if (Configuration.Settings.IsProcessImageLayoutFeatureSet(EcConfigDeviceSettings.EProcessImageLayout.EWithProtocolHeaders))
					phyBitOffset += 128;

				if (Configuration.Settings.IsProcessImageLayoutFeatureSet(EcConfigDeviceSettings.EProcessImageLayout.EWithVlanTag))
					phyBitOffset += EthernetVlanHdrBitlen;
			}

			// Each frame's logical data starts on a new 1048576-byte boundary of the logical
			// address space.
			LaddrFrameAlign();

			// Pending logical datagrams belong to the frame being closed, so they are emitted
			// before _curFrame is replaced.
			AddLogicalCmdsToFrame();

			_curFrame = new EcDependencyFrame(this);
			_curCyclicTask.Frames.Add(_curFrame);

			return;
		}

		private void FrameIncDgram(uint payloadBytelen)
		{
			// Counts one whole datagram: a 4-byte payload adds 80 + 32 + 16 = 128 bits.
			_frameBufBitlen += EcatDgramHdrBitlen + 8 * payloadBytelen + EcatWkcBitlen;
		}

		private void AddLogicalCmdsToFrame()
		{
			var dependency = Configuration.Dependency;

			foreach (var lcmd in _curLogicalCommands)
				dependency.CreateLogicalPduCmd(_curFrame, lcmd);

			_curLogicalCommands.Clear();
		}

		EcDependencyLogicalCommand NewLogicalDgram(EcDependencySyncUnitPair suPair, ref uint phyBitOffset, bool appendWkc)
		{
			// Aligns, then adds the 80-bit header, plus 16 WKC bits when appendWkc is set, to the
			// frame buffer; in header mode these are added to the physical cursor too. The new
			// command takes the pair's command type and WKC increment and is queued for the
			// current frame, and the pair's slave becomes _prevSlave.
			DgramAlign(ref phyBitOffset); // Align datagram

			uint wkc_bitlen = 0;
			if (appendWkc)
				wkc_bitlen += EcatWkcBitlen;

			var dgramBitlen = wkc_bitlen + EcatDgramHdrBitlen; // Last command in datagram need to obtain WKC.

			_frameBufBitlen += dgramBitlen;
			if (_allocateWithHeaders)
				phyBitOffset += dgramBitlen;

			var curLogicalDgram = new EcDependencyLogicalCommand(suPair.CommandType, suPair.WkcIncrement);
			_curLogicalCommands.Add(curLogicalDgram);

			_prevSlave = suPair.SlaveConfig.Settings.PhysAddr;

			return curLogicalDgram;
		}

		private void DgramAlign(ref uint phyBitOffset)
		{
			// Datagrams start on whole bytes in the image and the frame buffer, and on a 2048-byte
			// boundary in logical address space.
			phyBitOffset = ByteAlignUp(phyBitOffset);

			_frameBufBitlen = ByteAlignUp(_frameBufBitlen);

			LaddrDgramAlign();
		}

		private void LaddrDgramAlign()
		{
			_logBitoffs = MaskAlignUp(_logBitoffs, LaddrDgramAlignmentBitmask);
		}

		private void LaddrFrameAlign()
		{
			_logBitoffs = MaskAlignUp(_logBitoffs, LaddrFrameAlignmentBitmask);
		}

		bool IsFrameFull(uint payloadBitlen, bool newDgram)
		{
			// Tests whether the payload still fits under the 11984-bit limit. A new datagram costs
			// header, WKC, payload and 16 more bits; extending the open one costs payload plus 16.
			// For example, 11800 used bits and a 100-bit new datagram give 11800 + 80 + 16 + 104 +
			// 16 = 12016, so the frame is full.
			payloadBitlen = ByteAlignUp(payloadBitlen);

			var endBitLen = ByteAlignUp(_frameBufBitlen); // In allnoshift mode, we dont need to calc the full eth frame header yet

			endBitLen += newDgram ? (EcatDgramHdrBitlen + EcatWkcBitlen + payloadBitlen + EcatWkcBitlen) : (payloadBitlen + EcatWkcBitlen);

			return endBitLen > EcatMtuBitlen;
		}

		private void GetDirAndOffset(EcDependencySyncUnitPair suPair, out EcPdoType dir, out uint phyBitOffset)
		{
			// A pair with Su2 is bidirectional and starts at the larger of the two cursors, which
			// keeps both images free at that offset. Otherwise Su1's type picks the cursor.
			Debug.Assert(suPair.Su1.Type == EcPdoType.EOutput || suPair.Su1.Type == EcPdoType.EInput);

			if (suPair.Su2 != null)
			{
				Debug.Assert(suPair.Su2.Type == EcPdoType.EOutput || suPair.Su2.Type == EcPdoType.EInput);
				dir = EcPdoType.EBoth;
				phyBitOffset = Math.Max(_phyInBitOffset, _phyOutBitOffset);
			}
			else if (suPair.Su1.Type == EcPdoType.EOutput)
			{
				dir = EcPdoType.EOutput;
				phyBitOffset = _phyOutBitOffset;
			}
			else
			{
				dir = EcPdoType.EInput;
				phyBitOffset = _phyInBitOffset;
			}
		}

		private void AllocateGroup(EcSyncUnitGroup group)
		{
			// Places each pair in order into the current datagram, frame and task, opening new
			// ones as flags and space require. It assigns the pair's physical Offset and, for
			// logical pairs, its logical start address.
			if (group.SyncUnitPairs.Count == 0)
				return;

			var newCyclicTask = false;
			var newFrame = false;
			var newDatagram = false;

			// BeginNewCyclicTask forces a new task, frame and datagram for the first pair only,
			// because all flags are cleared at the end of each iteration.
			if (group.GroupSettings.BeginNewCyclicTask)
			{
				newCyclicTask = true;
				newFrame = true;
				newDatagram = true;
			}
			if (group.GroupSettings.BeginNewDatagram || _curLogicalCommand == null)
			{
				newDatagram = true;
			}

			var curNodeAddr = group.SyncUnitPairs[0].SlaveConfig.Settings.PhysAddr;
			foreach (var suPair in group.SyncUnitPairs)
			{
				GetDirAndOffset(suPair, out EcPdoType dir, out uint phyBitOffset);
				// In header mode, and for bidirectional pairs, both cursors start at the same
				// position.
				if (_allocateWithHeaders || dir == EcPdoType.EBoth)
				{
					_phyInBitOffset = phyBitOffset;
					_phyOutBitOffset = phyBitOffset;
				}
				var pduCnt = suPair.BitLen;

				if (curNodeAddr != suPair.SlaveConfig.Settings.PhysAddr)
				{
					_prevSlave = curNodeAddr;
					curNodeAddr = suPair.SlaveConfig.Settings.PhysAddr;
				}

				// && binds tighter than ||, so SeparateSu forces a new datagram even when no
				// logical command is open.
				if (_curLogicalCommand != null && suPair.CommandType != _curLogicalCommand.CommandType || suPair.Su1.Information.SeparateSu == true)
				{
					newDatagram = true;
				}

				if (newCyclicTask)
				{
					// The task index comes from the pair's sync-unit information, and
					// CyclicTaskNew also opens the task's first frame at phyBitOffset.
					CyclicTaskNew(ref phyBitOffset, suPair.Su1.Information.DependencyCyclicTaskIdx);
					newDatagram = true;
				}

				// A full frame is closed. newFrame then keeps NewLogicalDgram from adding a WKC
				// for a datagram that stayed in the old frame.
				if (IsFrameFull(pduCnt, newDatagram))
				{
					FrameNew(ref phyBitOffset);
					newFrame = true;
					newDatagram = true;
				}

				var fastpath = suPair.UseLogicalCommand;

				// Logical pairs share datagrams. The WKC increment grows once per change of slave
				// address inside an existing datagram.
				if (fastpath)
				{
					if (newDatagram)
						_curLogicalCommand = NewLogicalDgram(suPair, ref phyBitOffset, appendWkc: !newFrame && _curLogicalCommand != null);

					Debug.Assert(_curLogicalCommand != null);
					_curLogicalCommand.SyncUnitPairs.Add(suPair);

					if (curNodeAddr != _prevSlave && !newDatagram)
					{
						_curLogicalCommand.WorkingCounter += suPair.WkcIncrement;
						_prevSlave = curNodeAddr;
					}
				}
				else
				{
					// Non-logical pairs each get their own fixed-address datagram, whose header
					// and WKC are counted at once.
					DgramAlign(ref phyBitOffset);

					/* Minimum datagram header len is 96 bit per Ethernet over Ethercat frame */
					var datagramBitOverhead = EcatDgramHdrBitlen + EcatWkcBitlen;
					_frameBufBitlen += datagramBitOverhead;
					if (_allocateWithHeaders)
						phyBitOffset += datagramBitOverhead;
				}

				suPair.Offset = phyBitOffset;
				var alignMask = GetAlignMask(group, dir, suPair);

				// Example: cursor 35 with mask 7 aligns to 40, so curAlign is 5, and a 12-bit pair
				// gets Offset 40 and moves the cursor to 52. Logical pairs are padded by the same
				// 5 bits, so logical and physical positions advance together.
				var alignedBitOffset = MaskAlignUp(phyBitOffset, alignMask);

				var curAlign = alignedBitOffset - phyBitOffset;

				if (fastpath)
				{
					_curLogicalCommand.BitLen += curAlign;
					_logBitoffs += curAlign;

					// The logical start is recorded after the padding and before the pair's own
					// bits are added.
					suPair.LogicalAddress.StartAddress = _logBitoffs;

					_curLogicalCommand.BitLen += pduCnt;
					_logBitoffs += pduCnt;
				}

				phyBitOffset += curAlign;
				_frameBufBitlen += curAlign;
				suPair.Offset += curAlign;
				_frameBufBitlen += pduCnt;
				phyBitOffset += pduCnt;

				if (!fastpath)
				{
					var dependency = Configuration.Dependency;

					dependency.CreateFixedPduCmd(_curFrame, suPair);
				}

				/* Only shift byte offset. Process image offsets are allowed to be overlapping */
				if (_allocateWithHeaders)
				{
					/* All layouts are accepted, but we calculate with overlapping! */
					_phyInBitOffset = phyBitOffset;
					_phyOutBitOffset = phyBitOffset;
				}
				else
				{
					// Without headers, only the cursor of the pair's direction moves, so input and
					// output data grow independently.
					switch (dir)
					{
						case EcPdoType.EBoth:
							_phyInBitOffset = phyBitOffset;
							_phyOutBitOffset = phyBitOffset;
							break;

						case EcPdoType.EOutput:
							_phyOutBitOffset = phyBitOffset;
							break;

						case EcPdoType.EInput:
							_phyInBitOffset = phyBitOffset;
							break;
					}
				}

				newCyclicTask = false;
				newFrame = false;
				newDatagram = false;
			}
		}

		private uint GetAlignMask(EcSyncUnitGroup group, EcPdoType dir, EcDependencySyncUnitPair suPair)
		{
			// Returns 7 for byte alignment or 0 for bit packing. A pair is bit packed only when
			// SearchMaximumVariableSize returns 1 for Su1 (and for Su2 if bidirectional),
			// ByteAlignProcessImage is off, and the group is not pinned without starting a new
			// datagram.
			var in8 = suPair.Su1.SearchMaximumVariableSize();
			if (in8 != 1)
				in8 = 8;

			uint out8 = 0;
			if (dir == EcPdoType.EBoth)
			{
				out8 = suPair.Su2.SearchMaximumVariableSize();
				if (out8 != 1)
					out8 = 8;
			}

			return (uint)((in8 == 8 || out8 == 8 || Configuration.Settings.ByteAlignProcessImage || (group.GroupSettings.PinGroup && !group.GroupSettings.BeginNewDatagram)) ? 7 : 0);
		}

		/// <summary>
		/// Determination of the FMMU configuration for a slave
		/// </summary>
		enum FmmuFilter
		{
			EFmmuPresent, /**< Evaluate only SyncUnits that are configured from an FMMU */
			EFmmuMissing  /**< Evaluate only SyncUnits that are not configured from an FMMU */
		}

		/* Checks whether the PDO matches the FMMU filter of its SyncUnit. */
		private static bool IsPdoIncluded(EcConfigSlave slaveCfg, EcInfoPdo pdo, FmmuFilter fmmuFilter)
		{
			// A PDO without an inputs or outputs SyncManager is never included. An FMMU counts as
			// present when one has the PDO's SU (null counts as 0) and the type of the
			// SyncManager's direction.
			var syncManager = GetSmForPdo(slaveCfg, pdo);
			if (syncManager == null)
				return false;

			var fmmuType = syncManager.Type == EcSyncManagerType.EInputs ? EcFmmuType.EInputs : EcFmmuType.EOutputs;

			var fmmuPresent = slaveCfg.Information.Fmmus.Any(fmmu => (fmmu.Su ?? 0) == (pdo.Su ?? 0) && fmmu.Type == fmmuType);

			switch (fmmuFilter)
			{
				case FmmuFilter.EFmmuPresent:
					return fmmuPresent;

				case FmmuFilter.EFmmuMissing:
					return !fmmuPresent;
			}

			return false;
		}

		/* Returns the process data SyncManager of the PDO, or null if there is none. */
		private static EcInfoSyncManager GetSmForPdo(EcConfigSlave slaveCfg, EcInfoPdo pdo)
		{
			var syncManagers = slaveCfg.Information.SyncManagers;

			// A null Sm, an index past the list, or a SyncManager that is neither inputs nor
			// outputs all give null.
			if (pdo.Sm == null || pdo.Sm >= syncManagers.Count)
				return null;

			var syncManager = syncManagers[(int)pdo.Sm.Value];

			return (syncManager.Type == EcSyncManagerType.EInputs || syncManager.Type == EcSyncManagerType.EOutputs) ? syncManager : null;
		}

		/// <summary>
		/// Creates a SyncUnit from the PDOs of a slave that match the FMMU filter and the SyncUnit index,
		/// ordered by SyncUnit and SyncManager number.
		/// </summary>
		/// <returns>The SyncUnit, or null if no PDO matches.</returns>
		private static EcDependencySyncUnit CreateSyncUnit(EcConfigSlave slaveCfg, IEnumerable<EcInfoPdo> pdoList, FmmuFilter fmmuFilter, int suIdx)
		{
			// Keeps the PDOs of the requested SU that pass the FMMU filter. FmmuPresent records
			// which filter built the unit.
			var populatedSyncUnit =
				(from pdo in pdoList.Cast<EcInfoPdo>()
				where (IsPdoIncluded(slaveCfg, pdo, fmmuFilter) && (pdo.Su ?? 0) == suIdx)
				orderby pdo.Su ?? 0, pdo.Sm
				select new EcDependencyPdo(slaveCfg, pdo)).ToList();

			if (populatedSyncUnit.Count == 0)
				return null;

			return new EcDependencySyncUnit(slaveCfg, suIdx)
			{
				PdoList = populatedSyncUnit,
				FmmuPresent = fmmuFilter == FmmuFilter.EFmmuPresent
			};
		}

		public static EcDependencyProcessImage CreateImage(EcConfigDevice devConfig)
		{
			// Construction also runs Create, which builds groups and pairs; Allocate remains a
			// separate call.
			var tmpImage = new EcDependencyProcessImage(devConfig);

			tmpImage.Create();

			return tmpImage;
		}

		private void Create()
		{
			// IsProcessImageLayoutFeatureSet receives both layout flags combined in one value.
			_allocateWithHeaders = Configuration.Settings.IsProcessImageLayoutFeatureSet(EcConfigDeviceSettings.EProcessImageLayout.EWithProtocolHeaders | EcConfigDeviceSettings.EProcessImageLayout.EWithVlanTag);

			// SuInformation is required for CreateSyncUnit
			// Creates SyncUnits if necessary:
			// Slaves, which only configure PDO but do not describing the PDO in the XML file obtain one (dummy) SyncUnit.
			foreach (var slave in Configuration.Slaves)
			{
				/* valid target configuration - continue with next slave */
				var maxFmmuSu = slave.Information.Fmmus.Max(fmmu => fmmu.Su);
				// Max over nullable Su values gives null when a slave has no FMMUs or no SU
				// numbers, and that slave is skipped. Otherwise SyncUnits is padded with default
				// units up to that index; for example, 1 existing unit and a highest Su of 2 add
				// units 1 and 2.
				if (maxFmmuSu == null)
				{
					continue;
				}
				for (var suIdx = slave.Information.SyncUnits.Count; suIdx <= maxFmmuSu; suIdx++)
				{
					slave.Information.SyncUnits.Add(EcInfoSyncUnit.CreateDefaultSu(slave.Information));
				}
			}

			// The same padding is repeated for the SU numbers of the input and output PDOs.
			foreach (var slave in Configuration.Slaves)
			{
				var pdoList = new List<EcInfoPdo>();
				pdoList.AddRange(slave.Information.InputPdos);
				pdoList.AddRange(slave.Information.OutputPdos);
				/* valid target configuration - continue with next slave */
				var maxPdoSu = pdoList.Max(pdo => pdo.Su);
				if (maxPdoSu == null)
				{
					continue;
				}
				for (var suIdx = slave.Information.SyncUnits.Count; suIdx <= maxPdoSu; suIdx++)
				{
					slave.Information.SyncUnits.Add(EcInfoSyncUnit.CreateDefaultSu(slave.Information));
				}
			}

			// Group creation relies on the padded SyncUnits lists.
			EcDependencyMasterSyncUnit.CreateSyncUnitGroups(this);
			PinnedSyncUnitGroups = AllSyncUnitGroups.Where(grp => grp.GroupSettings.PinGroup == true).ToList();
			AutoSyncUnitGroups = AllSyncUnitGroups.Where(grp => grp.GroupSettings.PinGroup == false).ToList();

			// determine attached slaves for each syncunit
			// Create all valid SyncUnit entities for inputs and outputs
			foreach (var pinnedSyncUnitGroup in PinnedSyncUnitGroups)
			{
				// In pinned groups with separate in/out offsets, a slave set to LRW with output
				// and input PDOs assigned to SyncManagers is reported through
				// EErrLrwActivatedForSlaveOfGroup. The group is named by its Name, or else "Group
				// n".
				if (pinnedSyncUnitGroup.GroupSettings.UseSeperateInOutOffset == false)
					continue;

				foreach (var pinnedSlaveConfig in pinnedSyncUnitGroup.Slaves)
				{
					var pdoList = pinnedSlaveConfig.Dependency.ProcessData.PdoList;
					if (
						UseLrw(pinnedSlaveConfig.Settings.UseLrw,
							pdoList.Count(pdo => pdo.Information.Type == EcPdoType.EOutput && pdo.Information.Sm != null),
							pdoList.Count(pdo => pdo.Information.Type == EcPdoType.EInput && pdo.Information.Sm != null)))
					{
						var groupName = string.Format("Group {0}", pinnedSyncUnitGroup.GroupNo);
						if (pinnedSyncUnitGroup.GroupSettings != null && !string.IsNullOrEmpty(pinnedSyncUnitGroup.GroupSettings.Name))
							groupName = pinnedSyncUnitGroup.GroupSettings.Name;

						Configuration.EniEngine.Notify(EcEniEngineCode.EErrLrwActivatedForSlaveOfGroup, pinnedSlaveConfig.Settings.CustomName, groupName);
					}
				}
			}

			// Builds the pairs of every group, pinned and auto, in list order.
			foreach (var syncUnitGroup in AllSyncUnitGroups)
			{
				AddGroupToProcessImage(syncUnitGroup);
			}
		}

		private bool UseLrw(bool isLrw, int outputSyncUnitCnt, int inputSyncUnitCnt)
		{
			// LRW needs the flag plus at least one output and one input; for example, (true, 2, 0)
			// gives false.
			return isLrw && outputSyncUnitCnt > 0 && inputSyncUnitCnt > 0;
		}

		private void AddGroupToProcessImage(EcSyncUnitGroup group)
		{
			// Creates up to four pairs per ESI sync unit: outputs and inputs with an FMMU, which
			// may combine into one LRW pair, and outputs and inputs without an FMMU, which never
			// combine.
			var suPairs = new List<EcDependencySyncUnitPair>();

			var isLrdLwrUsed = false;
			foreach (var info in group.EsiSyncUnits)
			{
				var slaveCfg = info.InformationSlave.Configuration;

				/* SuIndex ist used in SuPair-creation */
				var suIndex = slaveCfg.Information.SyncUnits.IndexOf(info);

				// create SuInformation and attach it to Slave's "shadow copy"
				/* fix group info to avoid wrong SM amount */
				slaveCfg.Dependency.GroupInfo = group;

				// In the single-logical-command layout, a slave using LRD/LWR gives up LRW and
				// marks the group, which then skips the command-type unification below.
				var useLrw = slaveCfg.Settings.UseLrw;

				if (Configuration.Settings.CyclicFrameLayout == EcConfigDeviceSettings.ECyclicFrameLayoutMode.ESingleLogicalCommandPerFrame)
				{
					useLrw = !slaveCfg.Information.UseLrdLwr && slaveCfg.Settings.UseLrw;
					if (slaveCfg.Information.UseLrdLwr)
						isLrdLwrUsed = true;
				}

				EcDependencySyncUnit outSu, inSu;

				/* Add pair for pinned PDOs*/
				outSu = CreateSyncUnit(slaveCfg, slaveCfg.Settings.OutputPdos, FmmuFilter.EFmmuPresent, suIndex);
				inSu = CreateSyncUnit(slaveCfg, slaveCfg.Settings.InputPdos, FmmuFilter.EFmmuPresent, suIndex);

				AddSuPair(suPairs, outSu, inSu, useLrw && outSu != null && inSu != null);

				/* Add pair for auto PDOs */
				outSu = CreateSyncUnit(slaveCfg, slaveCfg.Settings.OutputPdos, FmmuFilter.EFmmuMissing, suIndex);
				inSu = CreateSyncUnit(slaveCfg, slaveCfg.Settings.InputPdos, FmmuFilter.EFmmuMissing, suIndex);

				AddSuPair(suPairs, outSu, inSu, useLrw: false);
			}

			/* Remove all SU-Pairs that contain no SU's (The can be created by DefaultSu) */
			var heap = suPairs.Where(p => p.BitLen == 0).ToList();

			// Pairs with no bits, such as those from default SUs, are dropped.
			foreach (var heapItem in heap)
			{
				suPairs.Remove(heapItem);
			}

			// Otherwise every logical pair of the group gets one command type: LRW if the group
			// has both input and output pairs or any combined pair, else LRD or LWR. For example,
			// two input-only pairs and one output-only pair all become LRW.
			if (isLrdLwrUsed == false && Configuration.Settings.CyclicFrameLayout == EcConfigDeviceSettings.ECyclicFrameLayoutMode.ESingleLogicalCommandPerFrame)
			{
				var inputSuCnt = 0;
				var outputSuCnt = 0;
				var lrwSuCnt = 0;

				foreach (var suPair in suPairs)
				{
					if (!suPair.UseLogicalCommand)
						continue;

					if (suPair.Su2 != null)
					{
						lrwSuCnt++;
					}
					else if (suPair.Su1.Type == EcPdoType.EInput)
					{
						inputSuCnt++;
					}
					else if (suPair.Su1.Type == EcPdoType.EOutput)
					{
						outputSuCnt++;
					}
				}

				foreach (var suPair in suPairs)
				{
					if (!suPair.UseLogicalCommand)
						continue;

					if (inputSuCnt > 0 && outputSuCnt > 0 || lrwSuCnt > 0)
					{
						suPair.CommandType = EcProcessDataCommandType.ELrw;
					}
					else if (inputSuCnt > 0)
					{
						suPair.CommandType = EcProcessDataCommandType.ELrd;
					}
					else if (outputSuCnt > 0)
					{
						suPair.CommandType = EcProcessDataCommandType.ELwr;
					}
				}
			}

			// Sorted by command type, then by descending auto-increment address. This order is the
			// group's allocation order and is appended to SyncUnitPairs.
			var orderedPairs = suPairs.OrderBy(suPair => suPair.CommandType).ThenByDescending(suPair => suPair.SlaveConfig.Dependency.AutoIncrementAddress); // Use correct AI order

			group.SyncUnitPairs = orderedPairs.ToList();

			SyncUnitPairs.AddRange(group.SyncUnitPairs);
		}

		static void AddSuPair(List<EcDependencySyncUnitPair> syncUnitPairList, EcDependencySyncUnit outSu, EcDependencySyncUnit inSu, bool useLrw)
		{
			/* either for output or input-only pairs */
			if (outSu == null && inSu == null)
				return;

			// The output unit, when present, becomes Su1. The other unit joins the same pair only
			// with useLrw; otherwise it gets a second pair. For example, both units without LRW
			// give an output pair followed by an input pair.
			var inSu1 = outSu ?? inSu;
			var inSu2 = ReferenceEquals(inSu1, outSu) ? inSu : outSu;

			var suPair = new EcDependencySyncUnitPair(useLrw);
			suPair.Add(inSu1);

			syncUnitPairList.Add(suPair);

			if (inSu2 == null)
				return;

			if (useLrw)
			{
				suPair.Add(inSu2);
			}
			else
			{
				/* don't use logical commands */
				suPair = new EcDependencySyncUnitPair(useLrw: false);
				suPair.Add(inSu2);

				syncUnitPairList.Add(suPair);
			}
			return;
		}

		public EcDependencySyncUnit LookupSyncUnit(uint physAddr, int smIdx)
		{
			// Returns the first unit among the slave's pairs, checking Su1 before Su2, that holds
			// SyncManager smIdx, or null if none does.
			foreach (var suPair in SyncUnitPairs)
			{
				if (suPair.SlaveConfig.Settings.PhysAddr != physAddr)
					continue;

				var out_ = suPair.Su1;
				var in_ = suPair.Su2;

				if (out_.HasSyncManager(smIdx)) return out_;
				if (in_ != null && in_.HasSyncManager(smIdx)) return in_;
			}

			return null;
		}

		private EcPdoType GetSuDir(EcDependencySyncUnitPair suPair)
		{
			GetDirAndOffset(suPair, out EcPdoType dir, out _);

			return dir;
		}

		IEnumerable<EcDependencySyncUnitPair> GetSuList(EcPdoType dir)
		{
			// Returns the pairs of the given direction plus the bidirectional pairs, ordered by
			// physical Offset.
			Debug.Assert(dir == EcPdoType.EOutput || dir == EcPdoType.EInput);

			return SyncUnitPairs.Cast<EcDependencySyncUnitPair>().Select(
				suPair => new
				{
					suPair,
					curDir = GetSuDir(suPair)
				}).Where(a =>
						a.curDir == dir || a.curDir == EcPdoType.EBoth).OrderBy(a =>
							a.suPair.Offset).Select(a => a.suPair);
		}

		private EcDependencySyncUnitPair GetFirstOverlapping(EcPdoType dir)
		{
			var orderedList = GetSuList(dir).ToList();

			// Walks the pairs in offset order, keeping the end of the previous one. For example, a
			// pair at 16 with 32 bits ends at 48, so a next pair at 40 overlaps. The first overlap
			// is reported with both slaves' PhysAddr and returned.
			uint lastOffs = 0;
			EcDependencySyncUnitPair lastSuPair = null;

			foreach (var curSuPair in orderedList)
			{
				if (curSuPair.Offset < lastOffs)
				{
					// log Error
					var direction = "?";
					if (curSuPair.Su2 != null)
					{
						direction = "'Input/Output'";
					}

					if (dir == EcPdoType.EInput)
					{
						direction = "'Input'";
					}
					else if (dir == EcPdoType.EOutput)
					{
						direction = "'Output'";
					}

					Debug.Assert(lastSuPair != null);
					Configuration.EniEngine.Notify(EcEniEngineCode.EErrOverlappingOffsets, direction, lastSuPair.SlaveConfig.Settings.PhysAddr, curSuPair.SlaveConfig.Settings.PhysAddr);
					return curSuPair;
				}

				lastOffs = curSuPair.Offset + curSuPair.BitLen;
				lastSuPair = curSuPair;
			}

			return null;
		}

		private uint GenerateTraceVariables(uint bitOffset)
		{
			// Lays out the configured trace variables from bitOffset and returns their total size
			// in bytes. Variables of 8 bits or more start on a byte, and the padding counts toward
			// the length. For example, from bit 100: a 3-bit variable at 100, one padding bit, a
			// 16-bit variable at 104, 20 bits in all, rounded to 24, so 3 bytes.
			uint bitLength = 0;
			Configuration.Dependency.TraceVariables.Clear();
			if (Configuration.Settings.TraceVariables.Count > 0)
			{
				foreach (var traceVariable in Configuration.Settings.TraceVariables)
				{
					var dependencyTraceVariable = new EcDependencyTraceVariable(traceVariable);
					if (!(traceVariable.BitSize < 8))
					{
						bitLength += ByteAlignUp(bitOffset) - bitOffset;
						bitOffset = ByteAlignUp(bitOffset);
					}
					dependencyTraceVariable.BitOffset = bitOffset;
					bitOffset += dependencyTraceVariable.Settings.BitSize;
					bitLength += dependencyTraceVariable.Settings.BitSize;
					Configuration.Dependency.TraceVariables.Add(dependencyTraceVariable);
				}
				bitLength = ByteAlignUp(bitLength);
			}
			return bitLength / 8;
		}

		void CheckOverlappingOffsets()
		{
			// || stops after an input overlap, so outputs are checked only when inputs have none,
			// and at most one notification results.
			if (GetFirstOverlapping(EcPdoType.EInput) != null || GetFirstOverlapping(EcPdoType.EOutput) != null)
			{
				return;
			}
		}

		private void GeneratePdoXML(XmlWriter writer, EcDependencyPdo pdo)
		{
			// Writes one Variable element per kept PDO entry, named CustomName.PdoName.EntryName
			// ("[-]" for an empty entry name) unless a custom process variable name is set.
			// Entries with index 0, or with neither name nor datatype, write nothing and end any
			// merge.
			var variables = new List<Variable>();
			Variable curVariable = null;
			EcDependencyPdoEntry lastPdoEntry = null;
			string lastName = null;

			foreach (var pdoEntry in pdo.PdoEntries)
			{
				var name = string.IsNullOrEmpty(pdoEntry.Information.Name)
					? "[-]"
					: pdoEntry.Information.Name;

				var variable = string.Format("{0}.{1}.{2}", pdo.SlaveConfig.Settings.CustomName, pdo.Information.Name, name);

				if (pdoEntry.Information.CustomProcessVariableName != null)
					variable = pdoEntry.Information.CustomProcessVariableName;

				// An entry with a RootVarName whose Name or root matches the last variable's name
				// is folded into that variable. Its bits are added only when its root equals the
				// root of the variable's first entry. For example, two 8-bit entries both named
				// and rooted "Value" become one 16-bit variable.
				if (curVariable != null &&
					lastName != null &&
					!string.IsNullOrEmpty(pdoEntry.Information.RootVarName) &&
					(lastName == pdoEntry.Information.Name || lastName == pdoEntry.Information.RootVarName)
					)
				{
					if (pdoEntry.Information.RootVarName == lastPdoEntry.Information.RootVarName)
						curVariable.BitLen += pdoEntry.Information.BitLen;
					continue;
				}

				if (pdoEntry.Information.Index == 0 || (pdoEntry.Information.Name == null && pdoEntry.Information.Datatype == null))
				{
					curVariable = null;
					lastPdoEntry = null;
					lastName = null;
					continue;
				}

				curVariable = new Variable
				{
					Name = variable,
					Comment = pdoEntry.Information.Comment,
					Datatype = pdoEntry.Information.Datatype,
					BitLen = pdoEntry.Information.BitLen,
					BitOffs = pdoEntry.BitOffs
				};
				lastPdoEntry = pdoEntry;
				lastName = name;
				variables.Add(curVariable);
			}

			foreach (var variable in variables)
			{
				writer.WriteStartElement("Variable");
				writer.WriteElementString("Name", variable.Name);
				if (variable.Comment != null)
					writer.WriteElementString("Comment", variable.Comment);
				if (variable.Datatype != null)
					writer.WriteElementString("DataType", variable.Datatype);
				writer.WriteElementString("BitSize", variable.BitLen.ToString());
				writer.WriteElementString("BitOffs", variable.BitOffs.ToString());
				writer.WriteEndElement();
			}
		}

		private void GenerateProcessImageXml(XmlWriter writer, EcPdoType type)
		{
			Debug.Assert(type == EcPdoType.EInput || type == EcPdoType.EOutput, "Unknown EcPdoType");

			// Writes Inputs or Outputs with ByteSize, then the PDOs of every unit of that type in
			// SyncUnitPairs order. Trace variables appear only under Outputs.
			uint byteSize;
			if (type == EcPdoType.EInput)
			{
				writer.WriteStartElement("Inputs");
				byteSize = ImageInByteSize;
			}
			else
			{
				writer.WriteStartElement("Outputs");
				byteSize = ImageOutByteSize;
			}

			writer.WriteElementString("ByteSize", byteSize.ToString());

			foreach (var syncUnitPair in SyncUnitPairs)
			{
				if (syncUnitPair.Su1 != null && syncUnitPair.Su1.Type == type)
				{
					foreach (var pdo in syncUnitPair.Su1.PdoList)
						GeneratePdoXML(writer, pdo);
				}

				if (syncUnitPair.Su2 != null && syncUnitPair.Su2.Type == type)
				{
					foreach (var pdo in syncUnitPair.Su2.PdoList)
						GeneratePdoXML(writer, pdo);
				}
			}

			if (type == EcPdoType.EOutput)
			{
				EcDependencyTraceVariable.GenerateXml(writer, Configuration.Dependency.TraceVariables);
			}

			if(type == EcPdoType.EInput)
			{
				// Input aliases with the inputs, output aliases with the outputs.
				EcDependencyVariableAlias.GenerateXml(writer, Configuration, isOutput: false);
			}
			else if(type == EcPdoType.EOutput)
			{
				EcDependencyVariableAlias.GenerateXml(writer, Configuration, isOutput: true);
			}

			writer.WriteEndElement();
		}

		public void GenerateXml(XmlWriter writer)
		{
			// Inputs are written before Outputs, both inside ProcessImage. The byte sizes are set
			// by Allocate.
			writer.WriteStartElement("ProcessImage");

			GenerateProcessImageXml(writer, EcPdoType.EInput);
			GenerateProcessImageXml(writer, EcPdoType.EOutput);

			writer.WriteEndElement();
		}

		/// <summary>
		/// Plain holder for one merged variable in GeneratePdoXML.
		/// </summary>
		public class Variable
		{
			public string Name { get; set; }
			public uint BitLen { get; set; }
			public string Comment { get; set; }
			public string Datatype { get; set; }
			public uint BitOffs { get; set; }
		}
	}
}
