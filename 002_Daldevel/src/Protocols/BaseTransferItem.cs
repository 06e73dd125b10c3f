namespace Daldevel.Protocols
{
    /// <summary>
    /// One item of a completed transfer, as the result classes copy it out of the native transfer.
    /// </summary>
    public class BaseTransferItem
    {
        public bool IsDirectory { get; set; }

        public string Name { get; set; }

        public CompletionCode Result { get; set; }
    }
}
