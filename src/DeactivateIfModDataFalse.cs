/*
 * Hides its object, or disables one chosen component instead, when the supplied condition is
 * false. It checks on Start and on each later enable, and never re-enables anything.
 */
using System;
using UnityEngine;

namespace PharloomFishing;

public class DeactivateIfModDataFalse : MonoBehaviour, GameMapPinLayout.IEvaluateHook
{
    private MonoBehaviour _component;
    
    /// <summary>
    /// Defaults to false, so without SetCondition the object is hidden on its first check.
    /// </summary>
    private Func<bool> _condition = () => false;
    private bool _hasStarted;
    private GameManager _gm;

    private void Start()
    {
        _hasStarted = true;
        ForceEvaluate();
    }

    private void OnEnable()
    {
        // The first enable comes before Start, and this flag leaves that first check to Start.
        if (!_hasStarted) return;
        ForceEvaluate();
    }

    public void ForceEvaluate()
    {
        if (_gm == null) _gm = GameManager.instance;
        if (_condition()) return;
        
        if (_component != null)
        {
            _component.enabled = false;
            return;
        }
        
        gameObject.SetActive(false);
    }

    public void SetCondition(Func<bool> condition)
    {
        _condition = condition;
    }

    public void SetComponent(MonoBehaviour component)
    {
        _component = component;
    }
}
