/*
 * Callback signature reporting a sender and the CompletionCode its command ended with.
 */
namespace Daldevel.Protocols
{
    public delegate void CompletedHandler(object sender, CompletionCode code);
}
