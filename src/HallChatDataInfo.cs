/*
 * Hall chat settings: a cooldown, a content limit, and four resource name strings.
 */
using UnityEngine;

public struct HallChatDataInfo {
	public float chatCD;
	public int contextMax;
	public string strTextInputPic;
	public string strVoiceInputPic;
	public string strFriendPerfab;
	public string strVoiceTipsPerfab;
}
