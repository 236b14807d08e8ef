using System;
using System.Globalization;

namespace DordaVio.Toolbox.PopUpAlarms.Definitions
{
   /// <summary>
   /// The texts of the comparison operators: the full label ("Is &gt;=") and, for the equality
   /// operators of bit fields, "Is" and "Is Not".
   /// </summary>
   public static class ComparisonOperatorExtensions
   {
      public static string ToLabel( this ComparisonOperator comparisonOperator )
      {
         return DefinitionsResources.ResourceManager.GetString( "ComparisonOperator_" + comparisonOperator, DefinitionsResources.Culture );
      } //ToLabel

      /// <summary>
      /// "Is" for Equal and "Is Not" for NotEqual; the other operators have their full label.
      /// </summary>
      public static string ToEqualityLabel( this ComparisonOperator comparisonOperator )
      {
         switch ( comparisonOperator )
         {
            case ComparisonOperator.Equal:
               return DefinitionsResources.EqualityComparisonOperator_Is;
            case ComparisonOperator.NotEqual:
               return DefinitionsResources.EqualityComparisonOperator_IsNot;
            default:
               return comparisonOperator.ToLabel();
         }
      } //ToEqualityLabel

      public static ComparisonOperator FromEqualityLabel( this string label )
      {
         if ( label == DefinitionsResources.EqualityComparisonOperator_Is )
         {
            return ComparisonOperator.Equal;
         }
         if ( label == DefinitionsResources.EqualityComparisonOperator_IsNot )
         {
            return ComparisonOperator.NotEqual;
         }
         throw new ArgumentException( string.Format( CultureInfo.CurrentCulture, "'{0}' is no equality operator", label ), "label" );
      } //FromEqualityLabel
   }
}
