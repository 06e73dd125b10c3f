// Stand-in for the DevExpress WPF library: the row drag and drop types of the tree list.
using System;
using System.Collections;
using System.Windows;

namespace DevExpress.Xpf.Core
{
    /// <summary>
    /// The data a tree list puts on the clipboard when it drags its own rows.
    /// </summary>
    public class RecordDragDropData
    {
        public RecordDragDropData(object[] records)
        {
            Records = records;
        }

        public object[] Records { get; }
    }

    /// <summary>
    /// Where a drop lands relative to the row under the mouse; Append is a drop below the last row.
    /// </summary>
    [Flags]
    public enum DropPosition
    {
        Before = 1,
        After = 2,
        Inside = 4,
        Append = 8,
    }

    public class DragRecordOverEventArgs : EventArgs
    {
        public DragRecordOverEventArgs(DragDropEffects effects)
        {
            Effects = effects;
        }

        public DragDropEffects Effects { get; set; }
    }

    public class DropRecordEventArgs : EventArgs
    {
        public DropRecordEventArgs(object targetRecord, DropPosition dropPosition, IDataObject data)
        {
            TargetRecord = targetRecord;
            DropPosition = dropPosition;
            Data = data;
        }

        public object TargetRecord { get; }

        public DropPosition DropPosition { get; }

        public IDataObject Data { get; }

        public bool Handled { get; set; }
    }

    public class StartRecordDragEventArgs : EventArgs
    {
        public StartRecordDragEventArgs(IEnumerable records)
        {
            Records = records;
        }

        public IEnumerable Records { get; }

        public bool AllowDrag { get; set; } = true;
    }

    public class CompleteRecordDragDropEventArgs : EventArgs
    {
        public CompleteRecordDragDropEventArgs(DragDropEffects effects)
        {
            Effects = effects;
        }

        public DragDropEffects Effects { get; set; }

        public bool Handled { get; set; }
    }
}
