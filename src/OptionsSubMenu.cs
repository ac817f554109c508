/*
 * Base for the options pages. It caches the visible text and image graphics beneath it once, so a
 * parent menu can fade the whole page with SetAlpha. It also exposes the header colour and the
 * button group's enabled state and selection.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class OptionsSubMenu : MonoBehaviour
{
    [SerializeField] protected TMP_Text _header;
    [SerializeField] protected MenuButtonGroup _menuGroup;

    private List<Graphic> _graphics;

    protected virtual void Awake()
    {
        StoreGraphics();
    }

    public void SetHeaderColor(Color c)
    {
        _header.color = c;
    }

    private void StoreGraphics()
    {
        if (_graphics != null)
        {
            return;
        }
        _graphics = GetAlphaChangingGraphics(gameObject);
    }

    private List<Graphic> GetAlphaChangingGraphics(GameObject obj)
    {
        var graphics = new List<Graphic>(obj.GetComponentsInChildren<TMP_Text>());
        graphics.AddRange(obj.GetComponentsInChildren<Image>());
        // Only active children whose alpha is above zero when cached are kept, so graphics that
        // start transparent stay hidden through later fades.
        return graphics.Where(x => x.color.a > 0).ToList();
    }

    public void SetAlpha(float alpha)
    {
        // SetAlpha may be called before Awake has run, so the cache is filled on demand here as
        // well.
        StoreGraphics();
        _graphics.SetAlpha(alpha);
    }

    public void SetMenuEnabled(bool enabled)
    {
        _menuGroup.enabled = enabled;
    }

    public virtual void PrepareForOpening(int selected = 0)
    {
        _menuGroup.UpdateSelected(selected);
    }
}
