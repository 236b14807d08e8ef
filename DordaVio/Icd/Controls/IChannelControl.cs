/*
 * Interface with a read-only display string and a settable active IChannel.
 */
using System;

namespace DordaVio.Icd.Controls
{
    public interface IChannelControl
    {
        String DisplayChannel { get; }
        IChannel ActiveChannel { get; set; }
    }
}
