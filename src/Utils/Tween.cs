/*
 * Animates a named property of any object one frame at a time through reflection. The constructor
 * reads the start value, and each Tick advances one frame, turns the frame count into an eased
 * fraction, interpolates according to the property's type and writes the result back. Tick returns
 * true when the tween is done, or when any step throws. Finished raises Complete and is not called
 * by Tick itself. Link and Next only store and return a follow-up tween.
 */
using System;
using UnityEngine;
using System.Reflection;

namespace Pellabex.Utils
{
public enum TweenFunction { OutQuad, InQuad, Linear }

public class Tween
{
    private object obj;
    private string property;
    private object start;
    private object target;
    private int frames;
    private int currentFrame;
    private PropertyInfo propertyInfo;
    private TweenFunction function;
    private Tween next;
    private int delay;

    public delegate void CompleteEventHandler(Tween tween);
    public event CompleteEventHandler Complete;

    public delegate void StartEventHandler(Tween tween);
    public event StartEventHandler Start;

    public Tween(object obj, string property, object target, int frames, TweenFunction function, int delay = 0)
    {
        this.obj = obj;
        this.property = property;
        // If no public instance property has this name, GetProperty returns null and the next line
        // throws, so bad names fail at construction.
        this.propertyInfo = obj.GetType().GetProperty(property);
        // The start value is captured now, not at the first Tick, so changes made to the property
        // during the delay are overwritten.
        this.start = propertyInfo.GetValue(obj, null);
        this.target = target;
        this.frames = frames;
        this.function = function;
        this.currentFrame = 0;
        this.delay = delay;
    }

    public void Link(Tween tween)
    {
        this.next = tween;
    }

    public Tween Next()
    {
        return this.next;
    }

    public bool Tick()
    {
        // Start fires once: delay keeps dropping below zero after it first reaches 0. With delay
        // 2, Ticks one and two return false, and Start fires on the third.
        if (delay == 0 && Start != null)
            Start(this);

        if (delay-- > 0)
            return false;

        try
        {
            float t = 0.0f;
            object value = null;
            this.currentFrame++;
            switch (this.function)
            {
                case TweenFunction.Linear:
                    // Example with frames 4 and currentFrame 1: Linear gives 0.25, InQuad gives
                    // 1/16 = 0.0625, and OutQuad gives sqrt(1)/sqrt(4) = 0.5.
                    t = (float)this.currentFrame / (float)this.frames;
                    break;
                case TweenFunction.InQuad:
                    t = (float)(this.currentFrame * this.currentFrame) / (float)(this.frames * this.frames);
                    break;
                case TweenFunction.OutQuad:
                    t = Mathf.Sqrt((float)this.currentFrame) / Mathf.Sqrt((float)this.frames);
                    break;
                default:
                    break;
            }
            // Chooses by the type's short name. Vector3 and Quaternion use unclamped
            // interpolation, Mathf.Lerp clamps t to 0..1 for floats, and any other type jumps to
            // the target on the final frame.
            switch (this.propertyInfo.PropertyType.Name)
            {
                case "Vector3":
                    value = Vector3.LerpUnclamped((Vector3)this.start, (Vector3)this.target, t);
                    break;
                case "Quaternion":
                    value = Quaternion.SlerpUnclamped((Quaternion)this.start, (Quaternion)this.target, t);
                    break;
                case "Single":
                    value = Mathf.Lerp((float)this.start, (float)this.target, t);
                    break;
                default:
                    value = this.currentFrame >= this.frames ? this.target : this.start;
                    break;
            }
            this.obj.GetType().GetProperty(this.property).SetValue(this.obj, value, null);

            return this.currentFrame >= this.frames;
        }
        catch
        {
            return true;
        }
    }

    public void Finished()
    {
        if (Complete != null)
            Complete(this);
    }
}
}
