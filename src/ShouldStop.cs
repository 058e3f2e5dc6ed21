/*
 * Polled after each replayed method call; true stops the replay.
 */
namespace BelneLia.TorroRex.ServiceHostWrapper
{
    public delegate bool ShouldStop();
}
