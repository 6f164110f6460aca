/*
 * Stand-in for HutongGames.PlayMaker, the game's state machines: an FSM component with a name,
 * named variables and events sent to it. The states themselves are the game's and are not run;
 * the last event received is kept so that the host can show it.
 */
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public class FsmBool { public bool Value; }
    public class FsmString { public string Value; }
    public class FsmFloat { public float Value; }

    public class FsmVariables
    {
        private readonly Dictionary<string, object> _variables = new();
        private T Find<T>(string name) where T : new() =>
            (T)(_variables.TryGetValue(name, out var v) ? v : _variables[name] = new T());
        public FsmBool FindFsmBool(string name) => Find<FsmBool>(name);
        public FsmString FindFsmString(string name) => Find<FsmString>(name);
        public FsmFloat FindFsmFloat(string name) => Find<FsmFloat>(name);
    }

    public static class ActionHelpers
    {
        public static PlayMakerFSM GetGameObjectFsm(GameObject go, string fsmName) => PlayMakerFSM.FindFsmOnGameObject(go, fsmName);
    }
}

public class PlayMakerFSM : MonoBehaviour
{
    public string FsmName;
    public string LastEvent;
    public FsmVariables FsmVariables { get; private set; } = new();

    public void SendEventSafe(string eventName)
    {
        LastEvent = eventName;
        Debug.Log($"FSM {gameObject.name}/{FsmName}: {eventName}");
    }

    public static PlayMakerFSM FindFsmOnGameObject(GameObject go, string fsmName) =>
        go.GetComponents<PlayMakerFSM>().FirstOrDefault(f => f.FsmName == fsmName);
}

public static class FSMUtility
{
    public static void SendEventToGameObject(GameObject go, string eventName)
    {
        foreach (var fsm in go.GetComponents<PlayMakerFSM>()) fsm.SendEventSafe(eventName);
    }
}
