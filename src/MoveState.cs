public enum MoveState {
    /// <summary>
    /// Still is 0, so a default MoveState means still.
    /// </summary>
    Still,          //静止状态
    Moving,         //移动状态
    Droping,        //掉落状态
}
