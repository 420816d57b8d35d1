using System.Collections.Generic;

public struct BalanceResultInfo
{
    /// <summary>
    /// Result order: state (0 win, 1 loss), entity id, db id, camp, tank, nickname, score result,
    /// time taken in seconds, kill rate, growth points, congratulations, and the accumulated quit
    /// time for draw or loss.
    /// </summary>
    public bool isWin { get; set; }
    
    //玩家结果信息()
    //状态:0胜1败
    //Entity_id:xxx
    //db_id:xxx
    //阵营:xxx
    //坦克:xxx
    //昵称:xxx
    //积分结果(int)
    //耗时xxx(s)
    //致死率:xxx%
    //成长积分:xxx(int)
    //获得道贺：xx
    //和/负：退出累计时间
    public List<object> result { get; set; }
}
