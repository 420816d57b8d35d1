// Stands in for the game server's chat: a line to a friend, to the hall, to the room, and in a battle.
using System.Linq;

namespace Server
{
    public class ChatArea : Area
    {
        // The client's EnumChatType.
        const uint P2P = 0, Hall = 1, Room = 2;

        /// <summary>A line on a channel: to the player with database id playerID (private), to every other
        /// player online (hall), or to the others at the sender's table (room). The client shows its own line itself.</summary>
        public void sendChat(Entity e, ulong playerID, uint chatType, int entityID, string sender, string content, string audio)
        {
            Account a = e.account;
            Table t = server.Area<RoomArea>().TableOf(a.id);
            var to = server.accounts.Values.Where(x => x != a && x.client != null
                && (chatType == P2P ? x.dbid == playerID : chatType == Hall || chatType == Room && t != null && t.players.ContainsKey(x.id)));
            foreach (Account x in to.ToList())
                x.client.controlled.Call("onReciveChat", chatType, (uint)e.id, a.dbid, sender, content, audio);
        }

        /// <summary>A line in a battle to its entities, every player's tank and its watchers, or, on channel 1 (the
        /// client's team channel), to the tanks of the sender's camp; the sender's client drops its own line.</summary>
        public void sendChatInGame(BattleArea.Tank e, ulong senddbid, int id, uint chatType, string sender, string content, string audio)
        {
            foreach (BattleArea.Tank t in server.entities.Values.OfType<BattleArea.Tank>().Where(t => t.battle == e.battle && !t.ai
                && (chatType != 1 || (byte)t.props["camp"] == (byte)e.props["camp"])))
                t.Call("onRecvChatInGame", senddbid, (uint)id, chatType, sender, content, audio);
        }
    }
}
