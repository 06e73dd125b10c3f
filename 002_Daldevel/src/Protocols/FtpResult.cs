/*
 * Turns a native transfer handle into a managed, read-only result. The constructor first reads the
 * overall result code, command type, resumable flag and tag. It then branches on the type: List
 * entries are copied into ListItem values, and other operations are copied into TransferItem
 * records. The handle is released once everything is read, unless the transfer is resumable. A
 * zero handle yields a FAIL result of type Empty without any native calls.
 */
using Daldevel.Launcher.Api.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Daldevel.Protocols
{
	public class FtpResult : IDaldevelProtocolsResult
	{
		/// <summary>
		/// A managed copy of one FtpNativeAPI.Item, so later reads do not depend on native memory.
		/// </summary>
		public struct ListItem : IDaldevelProtocolsResultListItem
		{
			internal ListItem(FtpNativeAPI.Item raw)
			{
				// A struct constructor must fully assign the struct before it calls auto-property
				// setters. Assigning default satisfies that rule.
				this = default(ListItem);
				this.Name = DaldevelProtocolsHelper.StringFromNativeUtf8(raw.FileName);
				this.Size = raw.FileSize;
				if((raw.Hour < 0) || (raw.Min < 0) || (raw.Sec < 0))
				{
					// A negative time part marks a date-only entry. For example, Year 2020, Month
					// 0, Day 5 becomes 5 January 2020 at midnight. An out-of-range date component
					// makes the DateTime constructor throw ArgumentOutOfRangeException.
					this.LastModified = new DateTime(raw.Year, (raw.Month + 1), raw.Day);
				}
				else
				{
					this.LastModified = new DateTime(raw.Year, (raw.Month + 1), raw.Day, raw.Hour, raw.Min, raw.Sec);
				}
				this.IsDirectory = (raw.IsDirectory == 0) ? false : true;
			}
			#region Interface Implementation : IDaldevelProtocolsResultListItem

			public bool IsDirectory { get; private set; }

			public DateTime LastModified { get; private set; }

			public string Name { get; private set; }

			public long Size { get; private set; }

			#endregion
		}

		/// <summary>
		/// Adds nothing to BaseTransferItem. It is the concrete type created for every entry in
		/// Details.
		/// </summary>
		public class TransferItem : BaseTransferItem
		{
		}

		/// <summary>
		/// Set only for Rename, Delete, Download, Upload and Move results, and otherwise
		/// IntPtr.Zero.
		/// </summary>
		private readonly IntPtr buffer;
		private readonly ResultType commandType;
		private readonly bool isResumable;
		/// <summary>
		/// Filled only for List results and otherwise null. GetList substitutes an empty array in
		/// that case.
		/// </summary>
		private readonly ListItem[] listItems;
		private readonly CompletionCode result;
		private readonly IntPtr transfer;
		private readonly IntPtr transferId;
		/// <summary>
		/// Null for List and Empty results.
		/// </summary>
		private readonly BaseTransferItem[] transferItems;

		public ResultType CommandType
		{
			get
			{
				return this.commandType;
			}
		}

		public BaseTransferItem[] Details
		{
			get
			{
				return this.transferItems;
			}

		}

		/// <summary>
		/// Returns the same value as CommandType.
		/// </summary>
		public ResultType DaldevelProtocolsCommandType
		{
			get
			{
				return this.commandType;
			}
		}

		/// <summary>
		/// The native transfer tag, or zero when the handle was zero.
		/// </summary>
		public IntPtr Id
		{
			get
			{
				return this.transferId;
			}
		}

		internal IntPtr Buffer
		{
			get
			{
				return this.buffer;
			}
		}

		public bool IsResumable
		{
			get
			{
				return this.isResumable;
			}
		}

		public ListItem[] List
		{
			get
			{
				return this.listItems;
			}
		}

		public CompletionCode Result
		{
			get
			{
				return this.result;
			}
		}

		internal FtpResult(IntPtr transfer)
		{
			this.transfer = transfer;
			// Returns before any native call, so nothing is released and List and Details stay
			// null.
			if(transfer == (IntPtr)0)
			{
				this.result = CompletionCode.FAIL;
				this.commandType = ResultType.Empty;
				this.isResumable = false;
				this.transferId = (IntPtr)0;
				return;
			}
			this.result = (CompletionCode)TransferNativeAPI.GetTransferResult(transfer);
			this.commandType = (ResultType)TransferNativeAPI.GetTransferType(transfer);
			this.isResumable = (TransferNativeAPI.IsTransferResumable(transfer) == 0) ? false : true;
			this.transferId = TransferNativeAPI.GetTransferTag(transfer);

			switch(this.commandType)
			{
				case ResultType.List:
				{
					UInt32 count = FtpNativeAPI.GetListItemCount(this.transfer);
					this.listItems = new ListItem[count];
					for(UInt32 index = 0; index < count; index++)
					{
						// PtrToStructure copies the native entry into a managed Item, which
						// ListItem then converts.
						FtpNativeAPI.Item rawItem = (FtpNativeAPI.Item)Marshal.PtrToStructure(FtpNativeAPI.GetListItem(this.transfer, index), typeof(FtpNativeAPI.Item));
						this.listItems[index] = new ListItem(rawItem);
					}
					break;
				}
				case ResultType.NewDir:
				case ResultType.IsConnected:
				{
					// These operations report one item. Its result is the overall transfer result,
					// and IsDirectory is forced to true.
					this.transferItems = new TransferItem[1];
					TransferItem item = new TransferItem();
					IntPtr itemPath = TransferNativeAPI.GetTransferItemPath(this.transfer);
					item.Name = DaldevelProtocolsHelper.StringFromNativeUtf8(itemPath);
					item.Result = (CompletionCode)TransferNativeAPI.GetTransferResult(this.transfer);
					item.IsDirectory = true;
					this.transferItems[0] = item;
					break;
				}
				case ResultType.Rename:
				case ResultType.Delete:
				case ResultType.Download:
				case ResultType.Upload:
				case ResultType.Move:
				{
					this.buffer = TransferNativeAPI.GetTransferBuffer(this.transfer);
					uint count = TransferNativeAPI.GetTransferItemCount(this.transfer);
					this.transferItems = new TransferItem[count];
					// The item accessors act on a native cursor. SeekFirstTransferItem positions
					// it before the loop, and SeekNextTransferItem advances it after each item is
					// read.
					TransferNativeAPI.SeekFirstTransferItem(this.transfer);
					for(uint i = 0; i < count; i++)
					{
						TransferItem item = new TransferItem();
						IntPtr itemPath = TransferNativeAPI.GetTransferItemPath(this.transfer);
						item.Name = DaldevelProtocolsHelper.StringFromNativeUtf8(itemPath);
						item.Result = (CompletionCode)TransferNativeAPI.GetTransferItemResult(this.transfer);
						item.IsDirectory = (TransferNativeAPI.GetTransferItemType(this.transfer) == 0) ? false : true;
						this.transferItems[i] = item;
						TransferNativeAPI.SeekNextTransferItem(this.transfer);
					}
					break;
				}
				default:
				{
					// An unrecognised type becomes Empty, with neither List nor Details filled.
					this.commandType = ResultType.Empty;
					break;
				}
			}

			// Runs after every native read, because they all need the handle. Resumable handles
			// stay alive so they can later be passed to Resume or Abort.
			if(!this.isResumable)
			{
				TransferNativeAPI.ReleaseTransfer(transfer);
			}
		}

		#region Interface Implementation : IDaldevelProtocolsResult

		/// <summary>
		/// Each ListItem struct is boxed into the interface array. A result with no list gives an
		/// empty array rather than null.
		/// </summary>
		public IDaldevelProtocolsResultListItem[] GetList()
		{
			var list = this.List;

			if(list != null)
				return list.OfType<IDaldevelProtocolsResultListItem>().ToArray();
			else
				return new IDaldevelProtocolsResultListItem[0];
		}

		#endregion
	}
}
