/*
 * Each frame calls LWFObjectWrap.AllDestroy, then AllUpdate.
 */
using UnityEngine;

public class LWFManager : MonoBehaviour {

	void Update () {
		LWFObjectWrap.AllDestroy ();

		LWFObjectWrap.AllUpdate ();

	}
}
