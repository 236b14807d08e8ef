using System;
using DordaVio.Icd.TreeView;

namespace DordaVio.Icd.Controls
{
    /// <summary>
    /// Contract for controls that show a channel and allow replacing it.
    /// </summary>
    public interface IChannelControl
    {
        String DisplayChannel { get; }
        IChannel ActiveChannel { get; set; }
    }
}
