/*
 * A disposable control that lists the channel consumers it holds.
 */
using System;
using System.Collections.Generic;

namespace DordaVio.Icd.Controls
{
    public interface IDashControl : IDisposable
    {
        IEnumerable<IChannelConsumer> ChannelConsumers { get; }
    }
}
