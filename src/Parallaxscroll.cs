using UnityEngine;

public class ParallaxScroll : MonoBehaviour {

	public GameObject segment1;
	public GameObject segment2;
	public GameObject segment3;

	public GameObject childContainer;

	public float segmentSize;
	public float scrollSpeed; 

	void Update() {
		MoveSegment(segment1, scrollSpeed);
		MoveSegment(segment2, scrollSpeed);
		MoveSegment(segment3, scrollSpeed);
	}

	void MoveSegment (GameObject segment, float distance) {
		segment.transform.Translate(scrollSpeed, 0, 0, Space.Self); 

		// A zero scrollSpeed skips both wrap checks.
		if (scrollSpeed < 0) {
			//reset when it goes off screen
			if (segment.transform.localPosition.x < -segmentSize) {
				// Jumping three segment widths puts it behind the other two segments; with
				// segmentSize 10, x -10.5 becomes 19.5.
				segment.transform.Translate(segmentSize * 3, 0, 0, Space.Self);
			}
		}

		//allow for reversal
		if (scrollSpeed > 0) {
			//reset when it goes off screen
			if (segment.transform.localPosition.x > segmentSize) {
				// Mirror of the left wrap for positive speeds.
				segment.transform.Translate(-segmentSize * 3, 0, 0, Space.Self);
			}
		}

		//if this scroll object has children we'll need to manually move them, what fun
		if (childContainer != null && segment == segment1) {

			//move the childContainer along with the objects
			childContainer.transform.Translate(scrollSpeed, 0, 0, Space.Self);  
		}
	}
}
