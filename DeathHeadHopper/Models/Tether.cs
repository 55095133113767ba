/*
 * Draws a curved, scrolling, glowing line between two world points each frame. Awake adds a
 * LineRenderer that borrows the material and texture mode of the local player's grab beam, and
 * Start seeds the smoothed midpoint and sets a tapering width curve. LateUpdate then rebuilds a
 * quadratic Bezier running from origin, through a lagging midpoint control point, to point, and
 * scrolls and tints the material. Callers set origin, point and colorInterpolation from outside,
 * and can call ResetCurvePointSmooth to snap the curve straight after the ends jump.
 */
using UnityEngine;

namespace DeathHeadHopper.Models;

public class Tether : MonoBehaviour
{
    public Vector3 origin;
    public Vector3 point;
    public Color tetherStartColor;
    public Color tetherEndColor;
    public float curveSpeed;
    public int curveResolution;
    public float colorInterpolation;
    public bool curveEnabled;
    public float width;

    [Header("Texture Scrolling")] public Vector2 scrollSpeed;

    private Vector3 curvePointSmooth;
    private LineRenderer lineRenderer;
    [HideInInspector] public Material lineMaterial;

    /// <summary>
    /// Defaults are set in the constructor so they hold before Awake and Start run. If a hex string
    /// fails to parse, a fully opaque built-in color is used instead. Otherwise the start color is
    /// made faint (alpha 0.1) and the end color stronger (alpha 0.4).
    /// </summary>
    public Tether()
    {
        tetherStartColor = ColorUtility.TryParseHtmlString("#00C4FD", out Color sColor) 
            ? new Color(sColor.r, sColor.g, sColor.b, 0.1f)
            : Color.blue;

        tetherEndColor = ColorUtility.TryParseHtmlString("#E70A17", out Color eColor) 
            ? new Color(eColor.r, eColor.g, eColor.b, 0.4f)
            : Color.red;
        
        curveSpeed = 2f;
        curveResolution = 20;
        curveEnabled = true;
        width = 0.11f;
        scrollSpeed = new Vector2(4.0f, 0.0f);
    }

    protected void Awake()
    {
        lineRenderer = gameObject.AddComponent<LineRenderer>();
        // Requires PlayerAvatar.instance and its PhysGrabber beam to exist at the moment this
        // component is added.
        LineRenderer energyBeam = PlayerAvatar.instance.GetComponent<PhysGrabber>().physGrabBeam.gameObject.GetComponent<LineRenderer>();

        lineRenderer.material = energyBeam.material;
        lineRenderer.textureMode = energyBeam.textureMode;
        lineRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        // The material read back from the renderer is kept so that ScrollTexture can change its
        // offset and colors each frame.
        lineMaterial = lineRenderer.material;
    }

    protected void Start() {
        ResetCurvePointSmooth();
        
        // Width rises from zero to full width by 10% of the length, eases to 64% by 90%, and ends
        // at 45%. With the default 0.11 that gives 0.11, about 0.070 and about 0.050.
        AnimationCurve curve = new AnimationCurve();
        curve.AddKey(0f, 0f);
        curve.AddKey(new Keyframe(0.1f, width, 0f, 0f));
        curve.AddKey(new Keyframe(0.9f, width * 0.64f, 0f, 0f));
        curve.AddKey(1f, width * 0.45f);
        lineRenderer.widthCurve = curve;
    }

    protected void LateUpdate()
    {
        DrawLine();
        ScrollTexture();
    }

    internal void ResetCurvePointSmooth() {
        curvePointSmooth = (origin + point) / 2.0f;
    }

    private void DrawLine()
    {
        float speed = curveSpeed;
        // With the curve turned off, the midpoint is chased at speed 20, so the line stays nearly
        // straight. At the default speed of 2 it sags and trails behind moving ends.
        if (!curveEnabled) {
            speed = 20f;
        }
        
        Vector3 curvePoint = (origin + point) / 2.0f;
        Vector3[] positions = new Vector3[curveResolution];

        // The lerp factor is deltaTime times speed. At 60 fps and speed 2 it closes about 3.3% of
        // the gap each frame. A factor above 1 is clamped by Lerp, which snaps the control point
        // to the midpoint.
        curvePointSmooth = Vector3.Lerp(curvePointSmooth, curvePoint, Time.deltaTime * speed);
        
        for (int i = 0; i < curveResolution; i++) {
            // Needs curveResolution of at least 2 so the divisor is nonzero. With 20, the samples
            // are 1/19 apart and the last one is exactly t = 1, landing on point.
            float t = i / (curveResolution - 1f);
            positions[i] = CalculateBezierPoint(t, origin, curvePointSmooth, point);
        }

        lineRenderer.positionCount = curveResolution;
        lineRenderer.SetPositions(positions);    
    }
    
    private Vector3 CalculateBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2)
    {
        // Quadratic Bezier formula
        return Mathf.Pow(1 - t, 2) * p0 + 2 * (1 - t) * t * p1 + Mathf.Pow(t, 2) * p2;
    }

    private void ScrollTexture()
    {
        if(lineMaterial)
        {
            // Offset grows with Time.time, so at a scroll speed of (4, 0) the texture slides 4 UV
            // units per second along the line.
            lineMaterial.mainTextureScale = new Vector2(1.0f, 1.0f);
            Vector2 scrollOffset = Time.time * scrollSpeed;
            lineMaterial.mainTextureOffset = scrollOffset;
            // colorInterpolation 0 gives the start color and 1 gives the end color. Emission is
            // set to the same color so the line glows in its current tint.
            lineMaterial.color = Color.Lerp(tetherStartColor, tetherEndColor, colorInterpolation);
            lineMaterial.EnableKeyword("_EMISSION");
            lineMaterial.SetColor("_EmissionColor", lineMaterial.color);
        }
    }
}
