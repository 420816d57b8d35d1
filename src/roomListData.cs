/// <summary>
/// Holds one room's listing data; derived checks report whether the room is in game, full when num
/// reaches sumNum, and whether a score falls inclusively between scoreLow and scoreHigh.
/// </summary>
public struct roomListData
{
    public int id, state;
    public string name;
    public bool hasPwd;
    public uint num, sumNum, scoreLow, scoreHigh, createTime;

    public bool isInGame
    {
        get
        {
            return state == (int)roomState.roomState_Game;
        }
    }

    public bool isInRange(uint score)
    {
        return score >= scoreLow && score <= scoreHigh;
    }

    public bool isFull
    {
        get
        {
            return num >= sumNum;
        }
    }
}
