/*
 * Carries remote paths for a drag-and-drop operation under a custom format name, while also
 * advertising the standard file-drop format.
 */
using System;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace Daldevel.Launcher.ProtocolControls
{
    [Serializable]
    public class FTPNodeTransferData : DataObject, ISerializable
    {
        public const string FTP_NODE_DATA_OBJECT = "FTP_DATA_OBJECT";

        //represents the remote path element that will be dropped to the destination location
        private readonly string[] remotePathsToDrop;

        /// <summary>
        /// The base object is registered with the file-drop format but holds null data.
        /// </summary>
        public FTPNodeTransferData(string[] remotePathsToDrop) : base(DataFormats.FileDrop, null)
        {
            this.remotePathsToDrop = remotePathsToDrop;
        }

        public override object GetData(string format)
        {
            // Other formats, including file-drop, get an empty object rather than null.
            if (format != FTP_NODE_DATA_OBJECT)
                return new object();

            return remotePathsToDrop;
        }

        public override bool GetDataPresent(string format)
        {
            // Only the custom format reports as present, even though GetFormats also lists
            // file-drop.
            return format == FTP_NODE_DATA_OBJECT;
        }

        public override string[] GetFormats()
        {
            return new[] { FTP_NODE_DATA_OBJECT, DataFormats.FileDrop };
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Serialization stores only the path array under the custom key.
            info.AddValue(FTP_NODE_DATA_OBJECT, remotePathsToDrop);
        }
    }
}
