/*
 * Resource name strings for hall UI pieces: the room item, shop panel, daily task, and lock and
 * star icons.
 */
using UnityEngine;

public struct HallResDataInfo {
	public string strRoomItem;
	public string strShopPanel;
	public string strDailyTask;
	public string strDailyTaskTips;
	public string strIconLockPic;
	public string strIconUnLockPic;
	public string strIconStarBG;
	public string strIconStar;
	public string strIconStarFix;
	public string strStarBox;
}
