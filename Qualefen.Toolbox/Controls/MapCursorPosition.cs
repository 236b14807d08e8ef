/*
 * A WPF control holding a brush, a map location and a map model as dependency properties. Whenever
 * the map model is replaced, it rebinds its location to the model's CursorPosition.Location path,
 * so Location follows the cursor of whichever model is currently assigned.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Models;
using Qualefen.Toolbox.ViewModels;
using DordaVio.DataAnalysis;
using System.Windows.Data;

namespace Qualefen.Toolbox.Controls
{
    public class MapCursorPosition : Control
    {
        public static readonly DependencyProperty BrushProperty =
            DependencyProperty.Register("Brush", typeof(Brush), typeof(MapCursorPosition), new FrameworkPropertyMetadata());

        public Brush Brush
        {
            get { return (Brush)GetValue(BrushProperty); }
            set { SetValue(BrushProperty, value); }
        }

        public static readonly DependencyProperty LocationProperty =
            DependencyProperty.Register("Location", typeof(MapLocationModel), typeof(MapCursorPosition), new FrameworkPropertyMetadata());

        public MapLocationModel Location
        {
            get { return (MapLocationModel)GetValue(LocationProperty); }
            set { SetValue(LocationProperty, value); }
        }

        public static readonly DependencyProperty MapModelProperty =
            DependencyProperty.Register("MapModel", typeof(IMapModel), typeof(MapCursorPosition), new FrameworkPropertyMetadata(OnMapModelChanged));

        public IMapModel MapModel
        {
            get { return (IMapModel)GetValue(MapModelProperty); }
            set { SetValue(MapModelProperty, value); }
        }

        private static void OnMapModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MapCursorPosition)d).OnMapModelChanged();
        }

        /// <summary>
        /// Each call replaces the previous binding on LocationProperty with a new one whose source
        /// is the new model, so any local Location value set earlier is overwritten. Because the
        /// path goes through CursorPosition, replacing the CursorPosition object on the same model
        /// is also followed, provided the model raises property change notifications.
        /// </summary>
        private void OnMapModelChanged()
        {
            SetBinding(LocationProperty, new Binding()
                {
                    Path = new PropertyPath("CursorPosition.Location"),
                    Source = MapModel
                });
        }
    }
}
