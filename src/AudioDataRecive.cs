using UnityEngine;

/// <summary>
/// Copied on assignment; a default instance holds null strings and a zero senderID.
/// </summary>
public struct AudioDataRecive {
	public uint senderID;	//发送者ID
	public float leftTime;	//持续时间
	public string sender;	// 发送者名字
	public string audioStr;	// 音频数据
	public string content;	// 内文
}
