// Stands in for the game server's tutorial logic: the chapter a new player is at, the tutorial
// battle's reward and the end of the tutorial.
namespace Server
{
    public class GuideArea : Area
    {
        /// <summary>The client reports each step it enters (finish 1) and leaves (finish 0); the server
        /// only keeps the last one, for the record.</summary>
        public void freshguide(Account a, int section, int guideID, int finish)
        {
            a.data["guideStep"] = section + ":" + guideID + ":" + finish;
        }

        /// <summary>Saved with the player, so that the next login resumes the tutorial at this chapter.</summary>
        public void setCurGuideSection(Account a, int section)
        {
            a.Set("curGuideSection", section);
        }

        /// <summary>The tutorial battle's result, as the client's step gives it: score, exp and gold are
        /// added (a level is earned later, by the player, in the hall).</summary>
        public void addGuideBalance(Account a, int score, int exp, int gold)
        {
            a.Set("score", (int)a.props["score"] + score);
            a.Set("exp", (uint)a.props["exp"] + (uint)exp);
            a.Set("money", (ulong)a.props["money"] + (ulong)gold);
        }

        /// <summary>Once finished, the tutorial is never shown again to this player.</summary>
        public void finishGuide(Account a)
        {
            a.Set("hasFinishGuide", (byte)1);
        }
    }
}
