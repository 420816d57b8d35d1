// Stands in for the server side of KBEngine entities: properties, client methods, who sees whom.
using System.Collections.Generic;

namespace Server
{
    public class Entity
    {
        public int id;
        public string className;
        /// <summary>Client properties, boxed as the type the client casts them to.</summary>
        public Dictionary<string, object> props = new Dictionary<string, object>();
        public V3 position, direction;
        /// <summary>Created on the clients as a world (cell) entity: onEnterWorld, positions.</summary>
        public bool world;
        /// <summary>The account whose client owns this entity (null for an AI entity).</summary>
        public Account account;
        /// <summary>The clients that have this entity.</summary>
        public readonly List<Session> viewers = new List<Session>();

        public void Set(string name, object value)
        {
            props[name] = value;
            foreach (Session s in viewers)
                s.Send("props", "id", id, "v", new Dictionary<string, object> { { name, value } });
        }

        /// <summary>Calls a method of this entity on its owner's client, if that client has it.</summary>
        public void Call(string method, params object[] args)
        {
            Session s = account == null ? null : account.client;
            if (s != null && viewers.Contains(s))
                s.Send("call", "id", id, "m", method, "a", args);
        }

        /// <summary>Calls a method of this entity on every client that has it.</summary>
        public void CallAll(string method, params object[] args)
        {
            foreach (Session s in viewers)
                s.Send("call", "id", id, "m", method, "a", args);
        }
    }

    /// <summary>An account, kept in the data file; while logged in it is the client's `Player` entity.</summary>
    public class Account : Entity
    {
        public string accountName, password;
        public ulong dbid;
        /// <summary>Saved server-side state the client never sees.</summary>
        public Dictionary<string, object> data = new Dictionary<string, object>();
        public Session client;

        public Account() { className = "Player"; account = this; }
    }
}
