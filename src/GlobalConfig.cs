/*
 * Holds client settings set in the inspector: a server list, the index of the server used for
 * login, and build flags read at startup.
 */
using UnityEngine;

public class GlobalConfig : MonoBehaviour
{
	public static GlobalConfig instance;
	public bool forceReadResourceFromStream;
	public IPAndPort[] servers = new IPAndPort[]{
        new IPAndPort(){ name = "服务器0", IP = "192.168.150.127", port = 20022 },
        new IPAndPort(){ name = "服务器1", IP = "192.168.150.127", port = 21014 },
        new IPAndPort(){ name = "服务器2", IP = "203.0.113.10", port = 20023 },
		new IPAndPort(){ name = "服务器3", IP = "203.0.113.10", port = 20024 },
		new IPAndPort(){ name = "服务器4", IP = "203.0.113.20", port = 30011 },
	};
    public int debugServer = 0;

	/// <summary>
	/// debugServer must be a valid index into servers; all three properties read the same entry.
	/// </summary>
	public string debugServerIP{ get { return servers [debugServer].IP; } }

	public int  debugServerPort{ get { return servers [debugServer].port; } }
	public string debugServerName{ get { return servers [debugServer].name; } }

	public LanguageType Language;

	void Awake()
	{
		instance = this;
		// Overrides any inspector value, so this flag is true after Awake.
		forceReadResourceFromStream = true;
	}

    public bool published = false;

    public float guidePos = -4.5f;
}
