/*
 * A moving particle trail that stops emitting once its movement ends and removes itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WayTip : BaseUnit {

    private bool noparticle = false;

    private ParticleSystem emitter;

    protected override void Update() {
        base.Update();

        if (!noparticle && nextMoveVector.sqrMagnitude == 0f && position == 1f) {
            noparticle = true;
            StartCoroutine(Off());
        }

        // Requested every frame, so the object is gone within 5 s of its first frame even if it
        // never stops.
        Destroy(gameObject, 5);
    }

    private void Start() {
        emitter = GetComponent<ParticleSystem>();
    }

    IEnumerator Off() {
        yield return new WaitForSeconds(0.075f);
        emitter.enableEmission = false;
        Destroy(gameObject, 2);
    }

}
