/*
 * Plain data holder of four unsigned numbers: area, unit, room and DialTab.
 */
namespace NetFloorTool.Device
{
	class SetRoomInfo
	{
		public uint AreaNo;
		public uint UnitNo;
		public uint RoomNo;
		public uint DialTab;
	}
}
