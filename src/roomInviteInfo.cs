/*
 * Value record of an invite's ID, seat, time stamp and player database ID.
 */
using UnityEngine;

public struct roomInviteInfo {
	public int				id;
	public int				seatPos;
	public uint				inviteTime;
	public ulong			playerDBID;

}
