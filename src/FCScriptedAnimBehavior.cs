/*
 * Moves transforms through a list of scripted position offsets, one entry after another. Start
 * launches Animate, which waits for each entry's _delay and then runs RunAnim once, forever, or
 * forever alternating direction, depending on _loopType. RunAnim eases the transform along _curve
 * from where it currently is toward that point plus _position, in world or local space. An entry
 * set to Loop or BackAndForth never finishes, so entries after it never start.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class FCScriptedAnim
{
    public Transform _t;
    public float _delay;
    public float _time;
    public FCScriptAnimLoopType _loopType;
    public FCScriptAnimCoordinatesType _coordinatesType;

    /// <summary>
    /// Offset added to the transform's position at the start of each run, not an absolute target.
    /// </summary>
    public Vector3 _position;
    public Quaternion _rotation;
    public Vector3 _scale;
    public AnimationCurve _curve;
    
}

public class FCScriptedAnimBehavior : MonoBehaviour
{
    public FCScriptedAnim[] _anims;

    void Start()
    {
        if (_anims.Length > 0)
        {
            StartCoroutine(Animate());
        }
    }

    IEnumerator Animate()
    {
        for (int i = 0; i < _anims.Length; i++)
        {
            FCScriptedAnim anim = _anims[i];

            if (anim._delay > 0)
            {
                yield return new WaitForSeconds(anim._delay);
            }

            switch (anim._loopType)
            {
                case FCScriptAnimLoopType.OneTime:
                    yield return StartCoroutine(RunAnim(anim));
                    break;

                // Each pass starts from where the last one ended, so an offset of (0,1,0) climbs
                // one more unit per pass.
                case FCScriptAnimLoopType.Loop:
                    while (true)
                    {
                        yield return StartCoroutine(RunAnim(anim));
                    }

                case FCScriptAnimLoopType.BackAndForth:
                    while (true)
                    {
                        yield return StartCoroutine(RunAnim(anim));
                        // Negating _position in place makes the second run go back by the same
                        // amount, e.g. (2,0,0) then (-2,0,0). The second negation restores the
                        // stored value before the next cycle.
                        anim._position = anim._position * -1f;
                        yield return StartCoroutine(RunAnim(anim));
                        anim._position = anim._position * -1f;
                    }
            }
        }
    }

    IEnumerator RunAnim(FCScriptedAnim anim)
    {
        // A zero offset skips the movement, and the method returns at once.
        if (anim._position != Vector3.zero)
        {
            Vector3 startPos, endPos;

            if (anim._coordinatesType == FCScriptAnimCoordinatesType.World)
            {
                startPos = anim._t.position;
                endPos = startPos + anim._position;
            }
            else
            {
                startPos = anim._t.localPosition;
                endPos = startPos + anim._position;
            }

            float t = 0;

            float time = 0;
            while (t < 1)
            {
                // t is computed before time advances, so the first frame samples the curve at 0.
                // The last sample can pass 1, e.g. 0.98 followed by 1.01. A zero _time makes t
                // 1 and ends after one frame.
                t = anim._time > 0 ? time / anim._time : 1f;
                time += Time.deltaTime;

                if (anim._coordinatesType == FCScriptAnimCoordinatesType.World)
                {
                    // Vector3.Lerp clamps its factor to 0..1, so curve values outside that range
                    // hold the transform at startPos or endPos.
                    anim._t.position = Vector3.Lerp(startPos, endPos, anim._curve.Evaluate(t));
                }
                else
                {
                    anim._t.localPosition = Vector3.Lerp(startPos, endPos, anim._curve.Evaluate(t));
                }

                yield return 1;
            }
        }
    }
}
