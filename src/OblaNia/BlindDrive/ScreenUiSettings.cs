/*
 * Holds two plain float offsets, one for lanes and one for the shoulder.
 */
namespace OblaNia.BlindDrive{
	public class ScreenUiSettings {
		public float LaneOffset;
		public float ShoulderOffset;
	}
}
