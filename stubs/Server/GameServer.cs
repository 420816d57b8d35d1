// Stands in for the KBEngine game server: loopback TCP, sessions, login, entities, the data file, and
// the dispatch of the clients' base and cell calls to the areas' handler methods.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using LitJson;

namespace Server
{
    /// <summary>
    /// An area of the game (accounts, rooms, battles, ...). Its public non-virtual methods whose first
    /// parameter is an Entity answer the clients' base and cell calls of the same name on that entity.
    /// </summary>
    public abstract class Area
    {
        public GameServer server;
        public virtual void onNewAccount(Account a) { }
        /// <summary>After the client has its Player entity.</summary>
        public virtual void onLogin(Account a, bool created) { }
        /// <summary>Before the account's session is dropped.</summary>
        public virtual void onLogout(Account a) { }
        /// <summary>After the client has its Player entity again, back from a battle or from watching one.</summary>
        public virtual void onBack(Account a) { }

        /// <summary>The rows of one of the game's tables.</summary>
        protected List<JsonData> Rows(string table) { return server.Table(table); }

        /// <summary>The row whose key field holds the id, or null.</summary>
        protected JsonData Row(string table, string key, long id) { return Rows(table).FirstOrDefault(r => (int)r[key] == id); }
    }

    public class GameServer
    {
        public const ushort ERR_NAME_PASSWORD = 2, ERR_ACCOUNT_LOGIN_ANOTHER = 3;
        // Sent on connect; the client shows them through serverErr.
        static readonly Dictionary<string, object> errors = new Dictionary<string, object> {
            { "2", "wrong account name or password" }, { "3", "the account logged in elsewhere" } };

        public readonly string dataFile, assets;
        public int Port { get; private set; }
        /// <summary>Top-level values of the data file besides the accounts (e.g. "notice"), kept on save.</summary>
        public Dictionary<string, object> saved = new Dictionary<string, object>();
        public readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        public readonly Dictionary<int, Entity> entities = new Dictionary<int, Entity>();

        readonly List<Area> areas = new List<Area>();
        // The game's tables (StreamingAssets/Android/datas.ab/Art/datas), each read once; used under the lock.
        readonly Dictionary<string, List<JsonData>> tables = new Dictionary<string, List<JsonData>>();
        readonly Dictionary<string, KeyValuePair<Area, MethodInfo>> handlers = new Dictionary<string, KeyValuePair<Area, MethodInfo>>();
        readonly List<Session> sessions = new List<Session>();
        readonly object sync = new object();
        TcpListener listener;
        int nextId = 1;

        public GameServer(string dataFile, string assets)
        {
            this.dataFile = dataFile;
            this.assets = assets ?? FindAssets();
            foreach (Type t in typeof(Area).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Area))).OrderBy(t => t.Name))
            {
                Area area = (Area)Activator.CreateInstance(t);
                area.server = this;
                areas.Add(area);
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    if (!m.IsVirtual && m.GetParameters().Length > 0 && typeof(Entity).IsAssignableFrom(m.GetParameters()[0].ParameterType))
                        handlers.Add(m.Name, new KeyValuePair<Area, MethodInfo>(area, m));
            }
            if (dataFile != null && File.Exists(dataFile))
                Load();
        }

        public T Area<T>() where T : Area { return areas.OfType<T>().First(); }

        internal List<JsonData> Table(string name)
        {
            if (!tables.TryGetValue(name, out List<JsonData> rows))
                tables[name] = rows = JsonMapper.ToObject(File.ReadAllText(Path.Combine(assets, "datas.ab", "Art", "datas", name + ".txt"))).Cast<JsonData>().ToList();
            return rows;
        }

        /// <summary>Runs the action after the delay, in turn with the clients' calls (KBEngine's addTimer).</summary>
        public void AddTimer(float seconds, Action action)
        {
            System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(seconds)).ContinueWith(_ =>
            {
                lock (sync)
                {
                    try { action(); }
                    catch (Exception ex) { Console.WriteLine("server: timer: " + ex); }
                }
            });
        }

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (sync)
            {
                foreach (Session s in sessions.ToList())
                    Drop(s);
                Save();
            }
        }

        void Accept()
        {
            while (true)
            {
                TcpClient tcp;
                try { tcp = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                Session s = new Session(this, tcp);
                lock (sync)
                {
                    sessions.Add(s);
                    s.Send("errs", "v", errors);
                }
                new Thread(s.Run) { IsBackground = true }.Start();
            }
        }

        internal void Receive(Session s, Dictionary<string, object> msg)
        {
            lock (sync)
            {
                if (!sessions.Contains(s))
                    return;
                try
                {
                    string t = (string)msg["t"];
                    if (t == "login")
                        Login(s, (string)msg["account"], (string)msg["password"]);
                    else if (entities.TryGetValue((int)msg["id"], out Entity e) && e.viewers.Contains(s))
                    {
                        if (t == "pos")
                            Moved(s, e, (V3)msg["pos"], (V3)msg["dir"]);
                        else
                            Dispatch(e, (string)msg["m"], (List<object>)msg["a"]);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("server: " + ex);
                }
                s.Send("ack", "seq", msg["seq"]);
            }
        }

        void Dispatch(Entity e, string method, List<object> args)
        {
            if (!handlers.TryGetValue(method, out KeyValuePair<Area, MethodInfo> h))
            {
                Console.WriteLine("server: no handler for " + e.className + "." + method);
                return;
            }
            ParameterInfo[] ps = h.Value.GetParameters();
            if (ps.Length != args.Count + 1 || !ps[0].ParameterType.IsInstanceOfType(e))
            {
                Console.WriteLine("server: " + e.className + "." + method + " does not take these arguments");
                return;
            }
            object[] a = new object[ps.Length];
            a[0] = e;
            for (int i = 1; i < ps.Length; i++)
                a[i] = Codec.To(args[i - 1], ps[i].ParameterType);
            try { h.Value.Invoke(h.Key, a); }
            catch (TargetInvocationException ex) { Console.WriteLine("server: " + method + ": " + ex.InnerException); }
        }

        void Login(Session s, string name, string password)
        {
            bool created = !accounts.TryGetValue(name, out Account a);
            // An empty account name is refused, as a wrong password is.
            if (name.Length == 0 || !created && a.password != password)
            {
                s.Send("out", "n", "onLoginFailed", "a", new object[] { ERR_NAME_PASSWORD });
                return;
            }
            if (created)
                a = Create(name, password);
            if (a.client != null)
            {
                a.client.Send("out", "n", "onKicked", "a", new object[] { ERR_ACCOUNT_LOGIN_ANOTHER });
                Drop(a.client);
            }
            s.account = a;
            a.client = s;
            Add(a);
            s.Send("out", "n", "onLoginBaseapp", "a", new object[0]);
            GiveClientTo(s, a);
            foreach (Area area in areas)
                area.onLogin(a, created);
        }

        /// <summary>Makes a new account, as on its first login. Its database id is also the nine-digit id the
        /// player is shown (the code friends add by): 100000001, 100000002, ... in the order made.</summary>
        public Account Create(string name, string password)
        {
            Account a = new Account { accountName = name, password = password, dbid = accounts.Values.Select(x => x.dbid).DefaultIfEmpty(100000000UL).Max() + 1 };
            accounts[name] = a;
            foreach (Area area in areas)
                area.onNewAccount(a);
            return a;
        }

        void Moved(Session s, Entity e, V3 pos, V3 dir)
        {
            e.position = pos;
            e.direction = dir;
            foreach (Session v in e.viewers)
                if (v != s)
                    v.Send("pos", "id", e.id, "pos", pos, "dir", dir);
        }

        internal void Drop(Session s)
        {
            lock (sync)
            {
                if (!sessions.Remove(s))
                    return;
                s.Close();
                Account a = s.account;
                if (a != null && a.client == s)
                {
                    foreach (Area area in areas)
                        area.onLogout(a);
                    a.client = null;
                }
                foreach (Entity e in entities.Values)
                    e.viewers.Remove(s);
                if (a != null && a.client == null)
                    Remove(a);
                Save();
            }
        }

        /// <summary>Gives the entity an id; clients get it through Show.</summary>
        public void Add(Entity e)
        {
            e.id = nextId++;
            entities[e.id] = e;
        }

        public void Remove(Entity e)
        {
            foreach (Session s in e.viewers.ToList())
                Hide(s, e);
            entities.Remove(e.id);
        }

        /// <summary>Creates the entity on the client.</summary>
        public void Show(Session s, Entity e)
        {
            if (e.viewers.Contains(s))
                return;
            e.viewers.Add(s);
            s.Send("create", "id", e.id, "cls", e.className, "v", e.props, "pos", e.position, "dir", e.direction,
                "world", e.world, "player", s.controlled == e);
        }

        public void Hide(Session s, Entity e)
        {
            if (e.viewers.Remove(s))
                s.Send("destroy", "id", e.id);
        }

        /// <summary>The client controls this entity from now on (KBEngine's giveClientTo): its entity
        /// so far is destroyed on the client, this one created there as the player.</summary>
        public void GiveClientTo(Session s, Entity e)
        {
            if (s.controlled != null)
                Hide(s, s.controlled);
            s.controlled = e;
            Hide(s, e);
            Show(s, e);
        }

        /// <summary>Gives the client its Player entity back (after a battle or watching one); the areas then
        /// send again what the client keeps in that entity or learns at login.</summary>
        public void GiveBack(Account a)
        {
            GiveClientTo(a.client, a);
            foreach (Area area in areas)
                area.onBack(a);
        }

        void Load()
        {
            saved = (Dictionary<string, object>)Codec.Decode(File.ReadAllText(dataFile));
            if (saved.TryGetValue("accounts", out object list))
                foreach (Dictionary<string, object> d in (List<object>)list)
                    accounts[(string)d["account"]] = new Account {
                        accountName = (string)d["account"], password = (string)d["password"], dbid = (ulong)d["dbid"],
                        props = (Dictionary<string, object>)d["props"], data = (Dictionary<string, object>)d["data"] };
        }

        void Save()
        {
            if (dataFile == null)
                return;
            saved["accounts"] = accounts.Values.Select(a => (object)new Dictionary<string, object> {
                { "account", a.accountName }, { "password", a.password }, { "dbid", a.dbid }, { "props", a.props }, { "data", a.data } }).ToList();
            File.WriteAllText(dataFile, Codec.Encode(saved));
        }

        static string FindAssets()
        {
            for (DirectoryInfo d = new DirectoryInfo(Directory.GetCurrentDirectory()); d != null; d = d.Parent)
            {
                string p = Path.Combine(d.FullName, "StreamingAssets", "Android");
                if (Directory.Exists(p))
                    return p;
            }
            return null;
        }
    }

    public class Session
    {
        readonly GameServer server;
        readonly TcpClient tcp;
        readonly NetworkStream stream;
        public Account account;
        /// <summary>The entity the client plays as: its Player, or another given by GiveClientTo.</summary>
        public Entity controlled;

        internal Session(GameServer server, TcpClient tcp)
        {
            this.server = server;
            this.tcp = tcp;
            tcp.NoDelay = true;
            stream = tcp.GetStream();
        }

        /// <summary>Sends {"t": kind, name: value, ...}.</summary>
        public void Send(string kind, params object[] fields)
        {
            Dictionary<string, object> msg = new Dictionary<string, object> { { "t", kind } };
            for (int i = 0; i < fields.Length; i += 2)
                msg[(string)fields[i]] = fields[i + 1];
            byte[] line = Encoding.UTF8.GetBytes(Codec.Encode(msg) + "\n");
            try { stream.Write(line, 0, line.Length); }
            catch (Exception) { }
        }

        internal void Run()
        {
            try
            {
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null)
                    server.Receive(this, (Dictionary<string, object>)Codec.Decode(line));
            }
            catch (Exception) { }
            server.Drop(this);
        }

        internal void Close() { tcp.Close(); }
    }
}
