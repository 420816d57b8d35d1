/*
 * Value type for one chat message. Content is filtered when assigned, with dirty words replaced by
 * "*" through ChatManager. isSelf is computed from the sender database id on every read, so it
 * also needs ChatManager.instance.
 */
using System;

public struct chatDataInfo
{

    public EnumChatType chatType { get; set; }
    public UInt32 sendID { get; set; }
    public UInt64 sendDBID { get; set; }

    public string sender { get; set; }

    // avoid dirty words
    private string goodContent;
    public string content
    {
        get
        {
            return goodContent;
        }

        set
        {
            // Assigning content needs ChatManager.instance; a default struct's content stays null
            // until set.
            if(ChatManager.instance.checkHasDirty(value))
            {
                goodContent = ChatManager.instance.replaceDirty(value, "*");
            }
            else
            {
                goodContent = value;
            }
        }
    }

    public string audioData { get; set; }

    public bool isSelf
    {
        get
        {
            return ChatManager.instance.isSelf(this.sendDBID);
        }
    }
    public Nullable<int> roomID { get; set; }

    public bool isFriendOfflineTip { get; set; }
}
