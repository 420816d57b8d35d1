// Stands in for the KBEngine client plug-in's Entity: the base of the game's entity classes.
using System.Collections.Generic;
using UnityEngine;

namespace KBEngine
{
    public class Entity
    {
        public int id;
        public string className;
        public Vector3 position, direction;
        /// <summary>The game's view of this entity.</summary>
        public object renderObj;
        internal bool inited, inWorld;
        internal readonly Dictionary<string, object> defined = new Dictionary<string, object>();

        public bool isPlayer() { return id == KBEngineApp.app.entity_id; }

        /// <summary>A property the server gave, boxed as its own type; null if it has not.</summary>
        public object getDefinedProperty(string name)
        {
            if (name == "position") return position;
            if (name == "direction") return direction;
            return defined.TryGetValue(name, out object v) ? v : null;
        }

        public virtual void __init__() { }
        public virtual void onDestroy() { }
        public virtual void onEnterWorld() { }
        public virtual void onLeaveWorld() { }

        public void baseCall(string methodname, params object[] arguments) { KBEngineApp.app.call("base", this, methodname, arguments); }
        public void cellCall(string methodname, params object[] arguments) { KBEngineApp.app.call("cell", this, methodname, arguments); }
    }
}
