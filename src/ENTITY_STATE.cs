namespace StarForce
{
    // 值为房间内玩家的 state (RoomInfoMgr.getState), 与 playerState 同一编号
    public enum ENTITY_STATE
    {
        ENTITY_STATE_READY = 2,     //在房间界面
        ENTITY_STATE_FREE = 5,      //离开房间界面 (准备中)
    }
}
