using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the handlers of each GameEventType and calls them in the order they were added.
/// </summary>
public class GameEventsManager : IWSingletonMonoBehaviourAuto<GameEventsManager>
{
    #region Fields
    private readonly Dictionary<GameEventType, List<Action<Dictionary<string, object>>>> handlers =
        new Dictionary<GameEventType, List<Action<Dictionary<string, object>>>>();
    #endregion

    #region Methods
    public void AddActionToEvent(GameEventType eventType, Action<Dictionary<string, object>> action)
    {
        if (action == null)
            return;
        List<Action<Dictionary<string, object>>> list;
        if (!handlers.TryGetValue(eventType, out list))
        {
            list = new List<Action<Dictionary<string, object>>>();
            handlers.Add(eventType, list);
        }
        list.Add(action);
    }

    /// <summary>
    /// Removes one registration of the handler. Delegates compare by target and method, so a new
    /// lambda never matches one added earlier.
    /// </summary>
    public void RemoveActionFromEvent(GameEventType eventType, Action<Dictionary<string, object>> action)
    {
        List<Action<Dictionary<string, object>>> list;
        if (action != null && handlers.TryGetValue(eventType, out list))
            list.Remove(action);
    }

    /// <summary>
    /// Calls the handlers registered when the call starts. A handler removed by an earlier one
    /// during the call is skipped; one added during the call runs from the next call on. A null
    /// parameters dictionary reaches the handlers as an empty one.
    /// </summary>
    public void CallEvent(GameEventType eventType, Dictionary<string, object> parameters = null)
    {
        List<Action<Dictionary<string, object>>> list;
        if (!handlers.TryGetValue(eventType, out list) || list.Count == 0)
            return;
        if (parameters == null)
            parameters = new Dictionary<string, object>();
        foreach (Action<Dictionary<string, object>> action in list.ToArray())
        {
            if (!list.Contains(action))
                continue;
            action(parameters);
        }
    }
    #endregion
}
