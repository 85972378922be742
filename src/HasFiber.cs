/*
 * MonoBehaviour base that runs one state fiber plus a list of optionally named sequences.
 * Subclasses must call UpdateFiber every frame; it advances sequences before the state fiber.
 */
using UnityEngine;
using System.Collections;

public class HasFiber : MonoBehaviour {
	int mPrevStateId = 0;
	int mStateId = 0;
	FiberExec mFiberExec = new FiberExec(null);
	FiberSequencerList mSequenceExec = new FiberSequencerList();

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	protected void UpdateFiber()
	{
		mSequenceExec.Update();
		mFiberExec.Update();
	}
	
	/// <summary>
	/// Replaces the running state coroutine and keeps the old state id for GetPrevStateId.
	/// </summary>
	public void SetExec(int state_id, IEnumerator exec)
	{
		mPrevStateId = mStateId;
		mStateId = state_id;
		mFiberExec.SetExec(exec);
	}
	
	public int GetStateId()
	{
		return mStateId;
	}
	
	public int GetPrevStateId()
	{
		return mPrevStateId;
	}
	public bool IsExecSequence(int name_hash_id)
	{
		return mSequenceExec.IsExec(name_hash_id);
	}
	
	public void AddSequence(IEnumerator exec)
	{
		mSequenceExec.AddSequence(exec);
	}
	
	public void AddSequence(int name_hash, IEnumerator exec)
	{
		mSequenceExec.AddSequence(name_hash, exec);
	}
	
	public void RemoveSequence(int name_hash)
	{
		mSequenceExec.RemoveSequence(name_hash);
	}
	
	public void ClearSequenceAll()
	{
		mSequenceExec.ClearSequenceAll();
	}
	
	public void SetPauseSequence(bool on)	{	mSequenceExec.SetPause(on);	}
}
