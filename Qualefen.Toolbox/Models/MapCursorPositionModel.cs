/*
 * Holds the map location under a cursor and raises LocationChanged whenever a location that
 * compares unequal with != is assigned. The constructor's assignment raises nothing, since no
 * handler can be attached yet.
 */
using System;

namespace Qualefen.Toolbox.Models
{
    public class MapCursorPositionModel
    {
        public MapCursorPositionModel(MapLocationModel location)
        {
            this.Location = location;
        }

        public event EventHandler LocationChanged;

        public MapLocationModel Location
        {
            get { return this.m_location; }
            set
            {
                if (value != this.m_location)
                {
                    this.m_location = value;
                    var eventHandler = this.LocationChanged;
                    if (eventHandler != null) eventHandler(this, EventArgs.Empty);
                }
            }
        }

        private MapLocationModel m_location;
    }
}
