/*
 * Gives UI Automation a fixed identity for a Grid-based container: the wrapper supplies a peer
 * that reports it as a pane with constant class and name strings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;

internal class WpfControlAutomationPeer : UIElementAutomationPeer
{
    public WpfControlAutomationPeer(FrameworkElement owner)
        : base(owner)
    { }

    protected override string GetClassNameCore()
    {
        return "Pane";
    }

    protected override AutomationControlType GetAutomationControlTypeCore()
    {
        return AutomationControlType.Pane;
    }

    protected override string GetNameCore()
    {
        return "WpfControlAutomationPeer";
    }
}
internal class WpfControlWrapper : Grid
{
    /// <summary>
    /// Replaces the default Grid peer, so automation clients see this container as a pane named by
    /// the custom peer.
    /// </summary>
    protected override AutomationPeer OnCreateAutomationPeer()
    {
        return new WpfControlAutomationPeer(this);
    }
}
