/*
 * Read-only tick contract giving a value, percentage, tick type, label and color.
 */
using System;
using System.Windows.Media;

namespace DordaVio.Icd.Controls
{
    public interface ITick
    {
        double Value { get; }
        double Percentage { get; }
        TickType TickType { get; }
        String Label { get; }
        Color Color { get; }
    }
}
