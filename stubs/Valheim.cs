// Stand-in for Valheim's world and network types (assembly_valheim, global namespace), written from
// TameCraft's calls: ZDOs keyed by stable hashes, one local peer that owns what it creates, a world clock
// that the host advances, prefab lookups and effects. A plain stand-in: no network, saving or rendering.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public readonly record struct ZDOID(long UserID, uint ID)
{
    public static readonly ZDOID None = default;

    public override string ToString() => $"{UserID}:{ID}";
}

public class ZDO
{
    private readonly Dictionary<int, object> _values = new();
    private long _owner;

    public ZDO(ZDOID uid, long owner)
    {
        m_uid = uid;
        _owner = owner;
    }

    public ZDOID m_uid;

    public long GetOwner() => _owner;
    public void SetOwner(long owner) => _owner = owner;
    public bool IsOwner() => _owner == ZDOMan.GetSessionID();

    public int GetInt(int hash, int defaultValue = 0) => Get(hash, defaultValue);
    public float GetFloat(int hash, float defaultValue = 0f) => Get(hash, defaultValue);
    public long GetLong(int hash, long defaultValue = 0L) => Get(hash, defaultValue);
    public bool GetBool(int hash, bool defaultValue = false) => Get(hash, defaultValue);
    public string GetString(int hash, string defaultValue = "") => Get(hash, defaultValue);

    public void Set(int hash, object value) => _values[hash] = value;

    private T Get<T>(int hash, T defaultValue) => _values.TryGetValue(hash, out object? value) && value is T typed ? typed : defaultValue;
}

public class ZDOMan
{
    private readonly Dictionary<ZDOID, ZDO> _zdos = new();
    private uint _nextId;

    public ZDOMan(long sessionID)
    {
        m_sessionID = sessionID;
        instance = this;
    }

    public static ZDOMan? instance { get; private set; }

    /// <summary>The peer this process plays.</summary>
    public long m_sessionID;

    public static long GetSessionID() => instance?.m_sessionID ?? 0L;

    public ZDO CreateNewZDO()
    {
        var zdo = new ZDO(new ZDOID(m_sessionID, ++_nextId), m_sessionID);
        _zdos[zdo.m_uid] = zdo;
        return zdo;
    }

    public ZDO? GetZDO(ZDOID id) => _zdos.TryGetValue(id, out ZDO? zdo) ? zdo : null;
}

/// <summary>The game's own ZDO keys.</summary>
public static class ZDOVars
{
    public static readonly int s_level = "level".GetStableHashCode();
    public static readonly int s_tamed = "tamed".GetStableHashCode();
    public static readonly int s_tameTimeLeft = "TameTimeLeft".GetStableHashCode();
    public static readonly int s_tameLastFeeding = "TameLastFeeding".GetStableHashCode();
    public static readonly int s_pregnant = "pregnant".GetStableHashCode();
    public static readonly int s_lovePoints = "lovePoints".GetStableHashCode();
    public static readonly int s_spawnTime = "spawntime".GetStableHashCode();
    public static readonly int s_growStart = "GrowStart".GetStableHashCode();
}

public static class StringExtensionMethods
{
    /// <summary>A hash of the text that is the same in every process and run.</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int hash = 5381;
            foreach (char c in str)
            {
                hash = (hash * 33) ^ c;
            }
            return hash;
        }
    }
}

public class ZNet
{
    public ZNet()
    {
        instance = this;
    }

    public static ZNet? instance { get; private set; }

    /// <summary>World time in seconds, advanced by the host.</summary>
    public double m_netTime;

    public double GetTimeSeconds() => m_netTime;
    public DateTime GetTime() => new DateTime((long)(m_netTime * TimeSpan.TicksPerSecond));
}

public class ZNetView : MonoBehaviour
{
    /// <summary>Set by the host before Instantiate to wake an object from a stored ZDO, as the game loads saved objects.</summary>
    public static ZDO? m_initZDO;

    private readonly Dictionary<string, Action<long, object[]>> _functions = new();
    private ZDO? _zdo;

    private void Awake()
    {
        _zdo = m_initZDO ?? ZDOMan.instance!.CreateNewZDO();
        m_initZDO = null;
    }

    public bool IsValid() => _zdo != null;
    public bool IsOwner() => _zdo != null && _zdo.IsOwner();
    public ZDO GetZDO() => _zdo!;

    public void Register<T>(string name, Action<long, T> f)
    {
        _functions.Add(name, (sender, parameters) => f(sender, (T)parameters[0]));
    }

    /// <summary>Sends the call to the object's owner: its handler runs there, as the owner's peer.</summary>
    public void InvokeRPC(string method, params object[] parameters)
    {
        if (!_functions.TryGetValue(method, out Action<long, object[]>? handler))
        {
            return;
        }
        ZDOMan zdoMan = ZDOMan.instance!;
        long sender = zdoMan.m_sessionID;
        zdoMan.m_sessionID = _zdo!.GetOwner();
        try
        {
            handler(sender, parameters);
        }
        finally
        {
            zdoMan.m_sessionID = sender;
        }
    }
}

public class ZNetScene
{
    public ZNetScene()
    {
        instance = this;
    }

    public static ZNetScene? instance { get; private set; }

    public readonly List<GameObject> m_prefabs = new();

    public GameObject? GetPrefab(string name) => m_prefabs.Find(prefab => prefab.name == name);
}

public class ObjectDB
{
    public ObjectDB()
    {
        instance = this;
    }

    public static ObjectDB? instance { get; private set; }

    public readonly List<GameObject> m_items = new();

    public GameObject? GetItemPrefab(string name) => m_items.Find(item => item.name == name);
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject)
    {
        string name = gameObject.name;
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return clone >= 0 ? name.Substring(0, clone) : name;
    }
}

public static class SpawnSystem
{
    /// <summary>Live creatures of the prefab within range (only those ready to procreate when asked).</summary>
    public static int GetNrOfInstances(GameObject prefab, Vector3 center, float maxRange, bool eventCreaturesOnly = false, bool procreationOnly = false)
    {
        string prefabName = Utils.GetPrefabName(prefab);
        return Character.GetAllCharacters().Count(c =>
            Utils.GetPrefabName(c.gameObject) == prefabName &&
            Vector3.Distance(c.transform.position, center) <= maxRange &&
            (!procreationOnly || c.GetComponent<Procreation>()?.ReadyForProcreation() == true));
    }
}

/// <summary>Visual and sound effects: nothing is shown here.</summary>
public class EffectList
{
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform? baseParent = null, float scale = 1f)
    {
        return Array.Empty<GameObject>();
    }
}
