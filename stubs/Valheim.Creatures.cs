// Stand-in for Valheim's creature components (assembly_valheim, global namespace), written from TameCraft's
// calls: characters, AI, taming, procreation, growing up, eggs and items, each with the plain game rule that
// TameCraft's patches act on. State lives in the object's ZDO, times come from the ZNet clock.
// The game-loop methods (UpdateAI, TamingUpdate, Procreate, GrowUpdate, OnDeath) are public so that the
// host can drive them; they are kept from being inlined so that Harmony's patches on them always run.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Character : MonoBehaviour
{
    private static readonly List<Character> s_characters = new();
    private ZNetView m_nview = null!;
    private bool m_dead;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>()!;
        s_characters.Add(this);
    }

    private void OnDestroy() => s_characters.Remove(this);

    public static List<Character> GetAllCharacters() => s_characters;

    public ZDOID GetZDOID() => m_nview.GetZDO().m_uid;
    public int GetLevel() => m_nview.GetZDO().GetInt(ZDOVars.s_level, 1);
    public void SetLevel(int level) => m_nview.GetZDO().Set(ZDOVars.s_level, level);
    public bool IsTamed() => m_nview.GetZDO().GetBool(ZDOVars.s_tamed);
    public void SetTamed(bool tamed) => m_nview.GetZDO().Set(ZDOVars.s_tamed, tamed);
    public bool IsDead() => m_dead;

    /// <summary>The character dies and is removed from the world.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnDeath()
    {
        m_dead = true;
        Destroy(gameObject);
    }
}

public class Humanoid : Character
{
    public string m_name = string.Empty;

    public string GetHoverName() => m_name;
}

public class BaseAI : MonoBehaviour
{
    private static readonly List<BaseAI> s_instances = new();
    private ZNetView m_nview = null!;
    private bool m_alerted;

    public static List<BaseAI> BaseAIInstances => s_instances;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>()!;
        s_instances.Add(this);
        ZDO zdo = m_nview.GetZDO();
        if (zdo.GetLong(ZDOVars.s_spawnTime) == 0L)
        {
            zdo.Set(ZDOVars.s_spawnTime, ZNet.instance!.GetTime().Ticks);
        }
    }

    private void OnDestroy() => s_instances.Remove(this);

    public TimeSpan GetTimeSinceSpawned() => ZNet.instance!.GetTime() - new DateTime(m_nview.GetZDO().GetLong(ZDOVars.s_spawnTime));
    public bool IsAlerted() => m_alerted;
    public void SetAlerted(bool alert) => m_alerted = alert;
}

public class MonsterAI : BaseAI
{
    public List<ItemDrop> m_consumeItems = new();
    public float m_consumeSearchRange = 5f;

    // No day/night despawning or raid events here.
    public void SetDespawnInDay(bool despawn)
    {
    }

    public void SetEventCreature(bool eventCreature)
    {
    }

    /// <summary>A hungry creature that is not alerted eats.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateAI(float dt)
    {
        Tameable? tameable = GetComponent<Tameable>();
        if (tameable != null && tameable.IsHungry() && !IsAlerted())
        {
            UpdateConsumeItem(GetComponent<Humanoid>()!, dt);
        }
    }

    /// <summary>Eats a live item within range whose prefab is one of its foods.</summary>
    private bool UpdateConsumeItem(Humanoid humanoid, float dt)
    {
        foreach (ItemDrop item in FindObjectsByType<ItemDrop>(FindObjectsSortMode.None))
        {
            string prefab = Utils.GetPrefabName(item.gameObject);
            if (Vector3.Distance(item.transform.position, transform.position) <= m_consumeSearchRange &&
                m_consumeItems.Exists(food => food.name == prefab))
            {
                Destroy(item.gameObject);
                GetComponent<Tameable>()?.OnConsumedItem(item);
                return true;
            }
        }
        return false;
    }
}

public class Tameable : MonoBehaviour
{
    public float m_tamingTime = 1800f;
    public float m_fedDuration = 120f;
    public EffectList m_sootheEffect = new();
    private ZNetView m_nview = null!;
    private Character m_character = null!;
    private MonsterAI? m_monsterAI;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>()!;
        m_character = GetComponent<Character>()!;
        m_monsterAI = GetComponent<MonsterAI>();
    }

    /// <summary>Pets a tamed creature.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Interact(Humanoid user, bool hold, bool alt) => IsTamed();

    public bool IsTamed() => m_character.IsTamed();

    public bool IsHungry()
    {
        DateTime lastFeeding = new DateTime(m_nview.GetZDO().GetLong(ZDOVars.s_tameLastFeeding));
        return (ZNet.instance!.GetTime() - lastFeeding).TotalSeconds > m_fedDuration;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnConsumedItem(ItemDrop item)
    {
        m_nview.GetZDO().Set(ZDOVars.s_tameLastFeeding, ZNet.instance!.GetTime().Ticks);
    }

    /// <summary>The game's rule: the owner tames a fed, calm, wild creature 3 seconds per update.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TamingUpdate()
    {
        if (!m_nview.IsOwner() || IsTamed() || IsHungry() || (m_monsterAI != null && m_monsterAI.IsAlerted()))
        {
            return;
        }
        m_monsterAI?.SetDespawnInDay(false);
        m_monsterAI?.SetEventCreature(false);
        DecreaseRemainingTime(3f);
        if (GetRemainingTime() <= 0f)
        {
            Tame();
        }
        else
        {
            m_sootheEffect.Create(transform.position, transform.rotation);
        }
    }

    private void DecreaseRemainingTime(float time)
    {
        m_nview.GetZDO().Set(ZDOVars.s_tameTimeLeft, Mathf.Max(0f, GetRemainingTime() - time));
    }

    public float GetRemainingTime() => m_nview.GetZDO().GetFloat(ZDOVars.s_tameTimeLeft, m_tamingTime);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Tame()
    {
        m_character.SetTamed(true);
        m_monsterAI?.SetAlerted(false);
    }

    // No saddles here.
    public bool HaveRider() => false;
}

public class Procreation : MonoBehaviour
{
    private static readonly System.Random s_random = new();

    public float m_updateInterval = 30f;
    public float m_totalCheckRange = 10f;
    public int m_maxCreatures = 5;
    public float m_partnerCheckRange = 3f;
    public float m_pregnancyChance = 0.33f;
    public float m_pregnancyDuration = 60f;
    public int m_requiredLovePoints = 3;
    public GameObject? m_offspring;
    private ZNetView m_nview = null!;
    private Character m_character = null!;
    private BaseAI m_baseAI = null!;
    private Tameable m_tameable = null!;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>()!;
        m_character = GetComponent<Character>()!;
        m_baseAI = GetComponent<BaseAI>()!;
        m_tameable = GetComponent<Tameable>()!;
    }

    /// <summary>
    /// A pregnancy past its duration ends with the offspring spawned beside the mother; otherwise a tamed,
    /// fed, calm creature with a partner in range and fewer creatures and young of its kind in its enclosure
    /// than the limit gains love points by chance
    /// and becomes pregnant at the required points.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Procreate()
    {
        if (!m_nview.IsOwner() || !m_character.IsTamed())
        {
            return;
        }
        ZDO zdo = m_nview.GetZDO();
        DateTime now = ZNet.instance!.GetTime();
        if (IsPregnant())
        {
            if ((now - new DateTime(zdo.GetLong(ZDOVars.s_pregnant))).TotalSeconds > m_pregnancyDuration)
            {
                zdo.Set(ZDOVars.s_pregnant, 0L);
                Vector3 position = transform.position;
                GameObject offspring = Instantiate(m_offspring!, new Vector3(position.x + 1f, position.y, position.z), transform.rotation);
                Character? young = offspring.GetComponent<Character>();
                young?.SetTamed(true);
                young?.SetLevel(m_character.GetLevel());
            }
            return;
        }
        if (m_tameable.IsHungry() || m_baseAI.IsAlerted() ||
            SpawnSystem.GetNrOfInstances(gameObject, transform.position, m_partnerCheckRange, false, true) < 2 ||
            SpawnSystem.GetNrOfInstances(gameObject, transform.position, m_totalCheckRange) +
            SpawnSystem.GetNrOfInstances(m_offspring!, transform.position, m_totalCheckRange) >= m_maxCreatures ||
            s_random.NextDouble() >= m_pregnancyChance)
        {
            return;
        }
        int lovePoints = GetLovePoints() + 1;
        if (lovePoints >= m_requiredLovePoints)
        {
            lovePoints = 0;
            zdo.Set(ZDOVars.s_pregnant, now.Ticks);
        }
        zdo.Set(ZDOVars.s_lovePoints, lovePoints);
    }

    public int GetLovePoints() => m_nview.GetZDO().GetInt(ZDOVars.s_lovePoints);
    public bool IsPregnant() => m_nview.GetZDO().GetLong(ZDOVars.s_pregnant) != 0L;
    public bool ReadyForProcreation() => m_character.IsTamed() && !IsPregnant() && !m_tameable.IsHungry();
}

public class Growup : MonoBehaviour
{
    public float m_growTime = 3000f;
    public GameObject? m_grownPrefab;
    private ZNetView m_nview = null!;
    private BaseAI m_baseAI = null!;

    private void Start()
    {
        m_nview = GetComponent<ZNetView>()!;
        m_baseAI = GetComponent<BaseAI>()!;
    }

    /// <summary>Past its grow time since spawning, the juvenile is replaced by the adult, with its level and tamed state.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GrowUpdate()
    {
        if (!m_nview.IsOwner() || m_baseAI.GetTimeSinceSpawned().TotalSeconds <= m_growTime)
        {
            return;
        }
        Character juvenile = GetComponent<Character>()!;
        Character adult = Instantiate(m_grownPrefab!, transform.position, transform.rotation).GetComponent<Character>()!;
        adult.SetTamed(juvenile.IsTamed());
        adult.SetLevel(juvenile.GetLevel());
        Destroy(gameObject);
    }
}

public class EggGrow : MonoBehaviour
{
    public float m_growTime = 1800f;
    public GameObject? m_grownPrefab;
    private ZNetView m_nview = null!;
    private ItemDrop m_item = null!;

    private void Start()
    {
        m_nview = GetComponent<ZNetView>()!;
        m_item = GetComponent<ItemDrop>()!;
        if (m_nview.GetZDO().GetLong(ZDOVars.s_growStart) == 0L)
        {
            m_nview.GetZDO().Set(ZDOVars.s_growStart, ZNet.instance!.GetTime().Ticks);
        }
    }

    /// <summary>Past its grow time since it was laid, the egg hatches a tamed creature with the egg's quality as level.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GrowUpdate()
    {
        DateTime laid = new DateTime(m_nview.GetZDO().GetLong(ZDOVars.s_growStart));
        if (!m_nview.IsOwner() || (ZNet.instance!.GetTime() - laid).TotalSeconds <= m_growTime)
        {
            return;
        }
        Character hatchling = Instantiate(m_grownPrefab!, transform.position, transform.rotation).GetComponent<Character>()!;
        hatchling.SetTamed(true);
        hatchling.SetLevel(m_item.m_itemData.m_quality);
        Destroy(gameObject);
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    // Each item gets its own data, as Unity copies serialized data for each instance.
    private void Awake() => m_itemData = m_itemData.Clone();

    public void SetQuality(int quality) => m_itemData.m_quality = quality;

    public class ItemData
    {
        public int m_quality = 1;
        public Dictionary<string, string> m_customData = new();
        public SharedData m_shared = new();

        public ItemData Clone()
        {
            var copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        public class SharedData
        {
            public string m_name = string.Empty;
        }
    }
}
