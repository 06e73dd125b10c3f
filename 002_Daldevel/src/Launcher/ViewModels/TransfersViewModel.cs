using System;
using System.Collections.ObjectModel;
using System.Linq;
using Daldevel.Protocols;

namespace Daldevel.Launcher.ViewModels
{
    /// <summary>
    /// The transfers of a file-transfer session, newest last. Transfers are added on the UI thread;
    /// progress and completion reports come from the client's threads and find their transfer by
    /// id.
    /// </summary>
    public class TransfersViewModel
    {
        public ObservableCollection<TransferViewModel> Transfers { get; } = new ObservableCollection<TransferViewModel>();

        public void AddTransfer(TransferViewModel transfer)
        {
            Transfers.Add(transfer);
        }

        public void OnProgressTransfer(TransferProgress transferProgress)
        {
            Find(transferProgress.TransferId)?.Update(transferProgress);
        }

        public void OnCompleteTransfer(TransferProgress transferProgress)
        {
            Find(transferProgress.TransferId)?.Update(transferProgress);
        }

        private TransferViewModel Find(IntPtr transferId)
        {
            return Transfers.ToArray().LastOrDefault(transfer => transfer.Id == transferId);
        }
    }
}
