/*
 * A one-time payable that stops taking payment as soon as it is paid. It fades the logo's alpha
 * along glowCurve over glowDuration seconds, then crumbles its debris, shows the controller object
 * with a sound, bobs the controller for 60 seconds and destroys itself.
 */
using UnityEngine;
using System.Collections;

public class PayableXbox : Payable
{
    public GameObject controller;
    public SpriteFX logo;
    public AudioEmitter crumbleSound;
    public AnimationCurve glowCurve;
    public float glowDuration = 1f;

    public override void Start()
    {
        base.Start();

        this.allowPayment = true;
    }

    public override void Pay()
    {
        this.StartCoroutine(PayInternal());
        // Payment is switched off straight away, so the sequence cannot be started twice.
        this.allowPayment = false;
    }

    IEnumerator PayInternal()
    {
        // Glow all logos
        float e = 0;
        while (e < glowDuration)
        {
            e += Time.deltaTime;
            // e / glowDuration runs from 0 to about 1 across the glow; the last frame can push it
            // slightly past 1.
            logo.alpha = glowCurve.Evaluate(e / glowDuration);
            yield return null;
        }

        // Crumble base and show controller
        GetComponent<DebrisGroup>().CrumblePercentage(1f);
        controller.SetActive(true);
        crumbleSound.Play(transform.position, 0);

        // Hover controller
        e = 0f;
        while (e < 60f)
        {
            e += Time.deltaTime;
            var pos = controller.transform.position;
            // The y is set outright rather than offset, so the controller swings 3 pixels
            // (converted to units) either side of y = 0, one cycle about every 4.2 s (2π / 1.5).
            pos.y = Mathf.Sin(e * 1.5f) * 3f / Dejiggler.pixelsPerUnit;
            controller.transform.position = pos;
            yield return null;
        }

        Destroy(gameObject);
    }
}
