/*
 * Declares a two-way conversion between items of a master list and items of a target list.
 */
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.AdvancedMath.BasicFuntionEditorPropertyModels;
using System;

namespace DordaVio.Toolbox.AdvancedMath.Converters
{
    public interface IListItemConverter
    {
        object Convert(object masterListItem);

        object ConvertBack(object targetListItem);
    }
}
