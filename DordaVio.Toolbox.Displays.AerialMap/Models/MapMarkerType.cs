/*
 * Map-side marker kinds; TrackMapModel fills them from track markers through ToMapMarkerType.
 */
namespace DordaVio.Toolbox.Displays.AerialMap.Models
{
	public enum MapMarkerType
	{
		Sector,
		Start,
		Finish,
		StartFinish
	}
}
