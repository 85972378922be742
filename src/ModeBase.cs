/*
 * Base component for game modes. Each instance owns one FiberExec for a single exec and one
 * FiberSequencerList for queued, hash-keyed sequences. Update drives both each frame through
 * UpdateFiber, sequences first, and subclasses reach them only through the protected wrappers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ModeBase : MonoBehaviour {

    FiberExec mFiberExec = new FiberExec(null);
    FiberSequencerList mSequenceExec = new FiberSequencerList();

	// Use this for initialization
	void Start () {
	}

    protected void UpdateFiber() {
        mSequenceExec.Update();
        mFiberExec.Update();
    }
	
    protected void SetExec(IEnumerator exec){
        mFiberExec.SetExec(exec);
    }
    
    protected void AddSequence(IEnumerator exec){
        mSequenceExec.AddSequence(exec);
    }
    protected void AddSequence(int hash_code, IEnumerator exec) {
        mSequenceExec.AddSequence(hash_code, exec);
    }
    protected void RemoveSequence(int hash_code) {
        mSequenceExec.RemoveSequence(hash_code);
    }
    protected bool IsExecSequence(int hash_code) {
        return mSequenceExec.IsExec(hash_code);
    }
    
	// Update is called once per frame
	void Update () {
        UpdateFiber();
    }
}
