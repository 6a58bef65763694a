/*
 * Paints a banner from the kingdom's coat of arms and repaints it whenever the coat of arms
 * changes. It subscribes in Start and unsubscribes on destroy. If cloth is unset, it falls back to
 * this object's SpriteFX.
 */
using UnityEngine;

public class Banner : MonoBehaviour
{
    public SpriteFX cloth;
    public SpriteRenderer emblem;
    public bool solid;
    public bool inverted;
    public bool usePattern = true;

    void Start() {
        if (cloth == null) {
            cloth = GetComponent<SpriteFX>();
        }
        AssignColorAndPattern();
        Controllers.kingdom.coatOfArms.OnChanged += HandleOnCoatOfArmsChanged;
    }

    void OnEnable() {
    }

    void AssignColorAndPattern() {
        if (usePattern) {
            cloth.GetComponent<SpriteRenderer>().sprite = Controllers.kingdom.coatOfArms.GetBannerSprite();
        }

        Color primary, secondary;
        // inverted swaps the two colors before solid is applied, so a solid inverted banner uses
        // the secondary color on both channels.
        if (!inverted) {
            primary = Controllers.kingdom.coatOfArms.primaryColor;
            secondary = Controllers.kingdom.coatOfArms.secondaryColor;
        }
        else {
            primary = Controllers.kingdom.coatOfArms.secondaryColor;
            secondary = Controllers.kingdom.coatOfArms.primaryColor;
        }
        if (!solid) {
            cloth.recolorA = primary;
            cloth.recolorB = secondary;
        }
        else {
            cloth.recolorA = cloth.recolorB = primary;
        }

        // The emblem is optional; without it, only the cloth is recolored.
        if (emblem != null) {
            emblem.sprite = Controllers.kingdom.coatOfArms.GetEmblemSprite();
            emblem.color = Controllers.kingdom.coatOfArms.emblemColor;
        }
    }

    void HandleOnCoatOfArmsChanged() {
        AssignColorAndPattern();
    }

    void OnDestroy() {
        Controllers.kingdom.coatOfArms.OnChanged -= HandleOnCoatOfArmsChanged;
    }
}
