//轮换显示类型
public enum SwipeCompleteShowType {
    /// <summary>
    /// Values are 0, 1, 2 in declared order; OnlyCurrent is the default.
    /// </summary>
    OnlyCurrent,        //只显示当前
    CurrentAndSides,    //显示当前和左右各一个
    All    //全部
}
