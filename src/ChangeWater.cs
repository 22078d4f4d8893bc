/*
 * On each key press, advances to the next object in waters, wrapping to the first after the last,
 * deactivates all of them and then activates only that one.
 */
using UnityEngine;

[System.Serializable]
public class ChangeWater : MonoBehaviour {
	public GameObject[] waters;
	
	private int currentIndex;
	// Update is called once per frame
	public virtual void Update() {
		if (Input.anyKeyDown)
		{
			if (currentIndex < waters.Length - 1) {
				currentIndex++;
			} else {
				currentIndex = 0;
			}
			
			foreach(GameObject waterNode in waters)
			waterNode.SetActiveRecursively(false);
		waters[currentIndex].SetActiveRecursively(true);
		}
	}
	
	public virtual void Main () { }
}
