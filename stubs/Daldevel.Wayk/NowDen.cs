// Stand-in for the Wayk SDK (Daldevel.Wayk.Net): the rendezvous (den) settings and the channels a
// sharee opens. There is no engine: the den never starts, no channel opens and no file transfer
// can be created.

namespace Daldevel.Wayk.Net
{
    public class NowDen
    {
        public static NowDen Instance { get; } = new NowDen();

        public string Url { get; set; }
        public bool Enabled { get; set; }
        public bool OnDemand { get; set; }

        public void EditEnter()
        {
        }

        public void EditLeave()
        {
        }

        public void Start()
        {
        }
    }

    public class NowChannel
    {
    }

    public delegate void NowFileTransferEventHandler(NowFileTransferChannel sender, NowFileTransferSession session);

    public class NowFileTransferChannel : NowChannel
    {
        public event NowFileTransferEventHandler OnFinish;
        public event NowFileTransferEventHandler OnCancel;
        public event NowFileTransferEventHandler OnUpdate;

        public void Start()
        {
        }

        public bool TryCreate(string fileName, out NowFileTransferSession session)
        {
            session = null;
            return false;
        }

        public void Cancel(NowFileTransferSession session)
        {
        }
    }

    public class NowFileTransferSession
    {
        public ulong FileSize { get; set; }
        public ulong TransferSize { get; set; }
    }
}
