/*
 * Integer state machine component. Assigning a different value to state fires leaveState with the
 * old state, records the change time and previous state, and then fires enterState with the new
 * state. State, newState and prevState all start at -1.
 */
using System;
using UnityEngine.Events;
using UnityEngine;
using Sirenix.OdinInspector;

namespace PRIBETRO {
public class FBFiniteStateMachine : SerializedMonoBehaviour {
    [SerializeField] private string          m_Label       = "FSM";
    [SerializeField] private float           m_StateChangeTime;
    [SerializeField] private int             m_State       = -1;
    [SerializeField] private int             m_NewState    = -1;
    [SerializeField] private int             m_PrevState   = -1;

    public event UnityAction<int> enterState;
    public event UnityAction<int> leaveState;

    public float stateChangeTime { 
        get { return m_StateChangeTime; }
        set { m_StateChangeTime = value; }
    }
    
    public float timeSinceStateChange { get { return Time.time - m_StateChangeTime; } } 

    /// <summary>
    /// Assigning the current value does nothing, and setting newState alone never triggers a
    /// change.
    /// </summary>
    public int state { 
        get { return m_State; } 
        set {
            if (m_State != value) {
                m_NewState = value;
                ChangeState();
            }
        }
    }

    public int newState { 
        get { return m_NewState; } 
        set { m_NewState = value; }
    }

    public int prevState { 
        get { return m_PrevState; } 
        set { m_PrevState = value; }
    }

    // ---

    private void ChangeState() {
        // A handler exception is logged and not rethrown. If leaveState throws, the time and state
        // stay unchanged.
        try {
            if (leaveState != null) leaveState(m_State);
            stateChangeTime = Time.time;
            m_PrevState = m_State;
            m_State = m_NewState;
            if (enterState != null) enterState(m_State);
        } catch (System.Exception e) {
            Debug.LogException(e);
        }
    }
}

} // end namespace
