/*
 * Plain data holder for an outgoing voice chat message: sender, receiver id, channel, text and
 * voice file, all set through public properties.
 */
using System;

public class VoiceChatSendInfo
{
    public String sendFun { get; set; }
    public uint recvID { get; set; }
    public uint sendChannel { get; set; }
    public String sendName { get; set; }
    public String content { get; set; }
    public String voiceFile { get; set; }
}
