/*
 * Only holds two public Transform arrays and has no behaviour of its own.
 */
using UnityEngine;

[System.Serializable]
public class sc_gridmember : MonoBehaviour {
	public Transform[] sides;
	
	public Transform[] refers;
	
	public virtual void Main () { }
}
