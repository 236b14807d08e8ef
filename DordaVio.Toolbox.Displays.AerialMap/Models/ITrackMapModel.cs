/*
 * Extends the map model contract with the Track it is built from.
 */
using System;
using DordaVio.Toolbox.Displays.AerialMap.Tracks;

namespace DordaVio.Toolbox.Displays.AerialMap.Models
{
	public interface ITrackMapModel : IMapModel
	{
        Track Track
        {
            get;
        }

        event EventHandler TrackChanged;
	}
}
