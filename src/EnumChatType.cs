/// <summary>
/// Chat channels; AllServer aliases Game, both value 3, so they are indistinguishable at runtime.
/// </summary>
public enum EnumChatType {
	EnumChatType_p2p=0,
	EnumChatType_Hall,
	EnumChatType_Room,
	EnumChatType_Game,
	EnumChatType_Team,
	EnumChatType_AllServer = EnumChatType_Game,		// 全服
}
