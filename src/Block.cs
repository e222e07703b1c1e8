/*
 * Tints a block's renderer through a per-renderer property block, switching between an active and
 * an inactive color whenever ToggleColor is called. Start fills both colors from hex codes and
 * applies the inactive one, while a nonInteractive block skips all of this.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Renderer))]
public class Block : MonoBehaviour
{
    public List<Block> connectedBlocks = new List<Block>();
    public bool isCollected = false;
    private bool isActive = false; //флаг активации блока 
    public bool nonInteractive = false;

    [Header("Color Settings")]
    public Color activeColor;
    public Color inactiveColor;

    private Renderer blockRenderer;
    private MaterialPropertyBlock propBlock;

    void Start()
    {
        if (nonInteractive)
        {
            return;
        }

        blockRenderer = GetComponent<Renderer>();
        if (blockRenderer != null)
        {
            propBlock = new MaterialPropertyBlock();
            blockRenderer.GetPropertyBlock(propBlock);

            // These parsed values replace any colors assigned in the inspector.
            ColorUtility.TryParseHtmlString("#A9CCE3", out activeColor);
            ColorUtility.TryParseHtmlString("#F0E5CF", out inactiveColor);
            SetColor(inactiveColor);
        }
    }

    public void ToggleColor(bool isActive)
    {
        if (nonInteractive)
        {
            return;
        }

        this.isActive = isActive;
        Color targetColor = isActive ? activeColor : inactiveColor;
        SetColor(targetColor);
    }

    void SetColor(Color color)
    {
        if (nonInteractive)
        {
            return;
        }

        // Start must run first so that propBlock and blockRenderer exist; the property block
        // recolors only this renderer and leaves the shared material unchanged.
        propBlock.SetColor("_Color", color);
        blockRenderer.SetPropertyBlock(propBlock);
    }

    public Vector3 getPosition()
    {
        return transform.position;
    }
}
