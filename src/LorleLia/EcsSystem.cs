/*
 * Keeps, per system, a list of the scene objects that pass its component test, and calls hooks as
 * objects join, leave or are updated. Start collects all matches once and calls OnEntityStart for
 * each, then OnSystemStart. After that the list changes only through Notify. The EcsExtensions
 * helpers call Notify on every system whenever a component is added or removed or a prefab is
 * instantiated. Each frame, Update runs OnSystemUpdate and then OnEntityUpdate over a copy of the
 * list, so hooks may add or remove entities safely during the loop.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A system keeps the active scene objects that carry all of its component types as entities,
/// in creation order, and hears of objects that join or leave them.
/// </summary>
public abstract class EcsSystemBase : MonoBehaviour
{
    public List<GameObject> entities = new List<GameObject>();

    /// <summary>
    /// Every object that has had OnEntityStart on this system. It is never cleared, so an object
    /// that leaves and later re-enters gets OnEntityEnter but not a second OnEntityStart.
    /// </summary>
    readonly HashSet<GameObject> seen = new HashSet<GameObject>();
    bool started;

    protected abstract bool Matches(GameObject entity);

    List<GameObject> Collect() => FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(Matches).ToList();

    void See(GameObject entity)
    {
        if (seen.Add(entity))
            OnEntityStart(entity);
    }

    /// <summary>
    /// Notify ignores everything until started is set, so objects that exist before Start are
    /// picked up only by the collect here.
    /// </summary>
    void Start()
    {
        RefreshEntities();
        started = true;
        OnSystemStart();
    }

    void Update()
    {
        OnSystemUpdate();
        foreach (var entity in entities.ToList())
            OnEntityUpdate(entity);
    }

    /// <summary>
    /// Replaces the list wholesale and fires no enter or exit hooks for the difference; only
    /// objects never seen before get OnEntityStart.
    /// </summary>
    public void RefreshEntities()
    {
        entities = Collect();
        entities.ForEach(See);
    }

    /// <summary>
    /// An object that is inactive or no longer matches is dropped with OnEntityExit. A newly
    /// matching one is appended, so the list keeps collect order followed by join order, and a
    /// duplicate notify does nothing.
    /// </summary>
    public void Notify(GameObject entity)
    {
        if (!started)
            return;
        if (entity.activeInHierarchy && Matches(entity))
        {
            if (entities.Contains(entity))
                return;
            entities.Add(entity);
            See(entity);
            OnEntityEnter(entity);
        }
        else if (entities.Remove(entity))
            OnEntityExit(entity);
    }

    public virtual void OnSystemStart() { }
    public virtual void OnSystemUpdate() { }
    public virtual void OnEntityStart(GameObject entity) { }
    public virtual void OnEntityEnter(GameObject entity) { }
    public virtual void OnEntityExit(GameObject entity) { }
    public virtual void OnEntityUpdate(GameObject entity) { }
}

public class EcsSystem<T1> : EcsSystemBase where T1 : Component
{
    protected override bool Matches(GameObject entity) => entity.GetComponent<T1>() != null;
}

public class EcsSystem<T1, T2> : EcsSystemBase where T1 : Component where T2 : Component
{
    protected override bool Matches(GameObject entity) => entity.GetComponent<T1>() != null && entity.GetComponent<T2>() != null;
}

public class EcsSystem<T1, T2, T3> : EcsSystemBase where T1 : Component where T2 : Component where T3 : Component
{
    protected override bool Matches(GameObject entity) =>
        entity.GetComponent<T1>() != null && entity.GetComponent<T2>() != null && entity.GetComponent<T3>() != null;
}

public static class EcsExtensions
{
    public static T AddEcsComponent<T>(this GameObject entity) where T : Component, new()
    {
        var component = entity.AddComponent<T>();
        NotifySystems(entity);
        return component;
    }

    public static void RemoveEcsComponent<T>(this GameObject entity) where T : Component
    {
        // DestroyImmediate removes the component before systems re-test Matches. Unity's deferred
        // Destroy would leave it in place for the rest of the frame, and the entity would not
        // exit.
        Object.DestroyImmediate(entity.GetComponent<T>());
        NotifySystems(entity);
    }

    public static GameObject CreateEntity(this GameObject prefab, Vector3 position, Quaternion rotation)
    {
        var entity = Object.Instantiate(prefab, position, rotation);
        NotifySystems(entity);
        return entity;
    }

    /// <summary>
    /// Fisher–Yates shuffle: Unity's integer Random.Range excludes its upper bound, so j runs over
    /// 0..i. For three items, i=2 picks j from {0,1,2}, then i=1 picks from {0,1}.
    /// </summary>
    public static void Shuffle<T>(this List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }

    static void NotifySystems(GameObject entity)
    {
        foreach (var system in Object.FindObjectsOfType<EcsSystemBase>())
            system.Notify(entity);
    }
}
