using UnityEngine;
using UnityEngine.UI;

public class Blink : MonoBehaviour
{
    public int blinkingTime = 10;
    int counter = 0;
    Image image;
    // Start is called before the first frame update
    void Start()
    {
        this.counter = this.blinkingTime;
        this.image = this.GetComponent<Image>();
    }

    // Update is called once per frame
    void Update()
    {
        this.counter--;
        // At 10, shows 10 frames then hides 10; <= makes zero or negative values toggle every
        // frame.
        if (this.counter <= 0)
        {
            this.counter = this.blinkingTime;
            this.image.enabled = !this.image.enabled;
        }
    }
}
