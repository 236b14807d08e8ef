/*
 * Declares the channel name a consumer reads and holds its assigned IChannel.
 */
namespace DordaVio.Icd.Controls
{
    public interface IChannelConsumer
    {
        string ConsumedChannelName { get; }
        
        IChannel ActiveChannel { get; set; }
    }
}
